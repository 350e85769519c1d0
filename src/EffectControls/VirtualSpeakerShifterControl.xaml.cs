/*
 * Shows eight speaker buttons on a circular canvas for one audio endpoint and lets the user move
 * them by dragging or by a timed spin, with an enable toggle and shared gain steps. The
 * constructor gives each SpeakerButton the endpoint Guid and its own gain slider and label.
 * Mouse-down sets the radius limits for the current drag mode. Mouse moves clamp the pointer into
 * that ring and, in ManualClockwise, turn all buttons by the dragged one's change of angle. In the
 * two spin modes a threading timer posts OnSpin to the dispatcher; the enable toggle, the mode
 * buttons and Unloaded start or stop it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ElmeZa.UI.Driver;

namespace ElmeZa.UI.EffectControls
{
    /// <summary>
    /// VirtualSpeakerShifterControl.xaml 的交互逻辑
    /// </summary>
    public partial class VirtualSpeakerShifterControl : UserControl, IUsrCtrlProperty
    {
        private System.Guid _audioUid;

        VelvoniaSdkService _sdkService;
        private const string propertyName_VSS_Enable = "Enable_SS_LFX";

        /// <summary>
        /// Gain limits are inclusive: the step buttons move a gain up only while it is below 4 and
        /// down only while it is above -13, and a gain already outside that range is not pulled
        /// back.
        /// </summary>
        private const int maxGain = 4;
        private const int minGain = -13;

        /// <summary>
        /// Null while no spin runs; only SetSpinTimer assigns it.
        /// </summary>
        System.Threading.Timer spinTimer;

        // UI coordinates
        const double CircleCenterX = 140.0;
        /// <summary>
        /// The centre and radii are in canvas coordinates; in Manual mode a dragged speaker is held
        /// inside the ring between radius 80 and 140.
        /// </summary>
        const double CircleCenterY = 140.0;
        const double OuterCircleRadius = 140.0;
        const double InnerCircleRadius = 80.0;
        /// <summary>
        /// These are the limits Speaker_Move actually applies. Each mouse-down sets them from the
        /// drag mode, and they stay 0 until then, which is harmless because moves are ignored
        /// before a mouse-down.
        /// </summary>
        private double _outerCircleRadius;
        private double _innerCircleRadius;

        /// <summary>
        /// Set only by a mouse-down in a mode that allows dragging, and cleared on mouse-up; the
        /// spin modes return before setting it, so moves are ignored while spinning.
        /// </summary>
        bool isMouseDown = false;

        const int spinInterval = 200; //ms
        /// <summary>
        /// 2 degrees every 200 ms gives 10 degrees per second, or a full turn in 36 seconds.
        /// </summary>
        const int spinStepAngle = 2;

        /// <summary>
        /// Kept only in this field and not read from the SDK; RefreshAllControls shows it on the
        /// radio buttons.
        /// </summary>
        DragMode dragMode = DragMode.Manual;

        /// <summary>
        /// Snapshot of the eight angles taken at mouse-down in ManualClockwise, in the order L, R,
        /// LS, RS, LB, RB, C, W. A speaker button's Tag must be its index in this array.
        /// </summary>
        int[] speakerAngle = new int[8];

        public List<string> propertyNames { get; set; } = new List<string>();

        /// <summary>
        /// The values are 0 to 3 in declaration order, and Button_DragMode_Click casts a radio
        /// button's Tag to this enum, so the Tag numbers must follow this order.
        /// </summary>
        enum DragMode
        {
            Clockwise,
            CounterClockwise,
            ManualClockwise,
            Manual,
        }

        public VirtualSpeakerShifterControl(System.Guid audioUid)
        {
            _audioUid = audioUid;
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
            InitializeComponent();

            InitPropertyNames();

            // Each button gets the endpoint and the slider and label it drives; the same three
            // assignments repeat for all eight speakers.
            Button_Speaker_L.audioUid = _audioUid;
            Button_Speaker_L.Slider_gain = Slider_Gain_L;
            Button_Speaker_L.Label_gain = Label_Gain_L;

            Button_Speaker_R.audioUid = _audioUid;
            Button_Speaker_R.Slider_gain = Slider_Gain_R;
            Button_Speaker_R.Label_gain = Label_Gain_R;

            Button_Speaker_LS.audioUid = _audioUid;
            Button_Speaker_LS.Slider_gain = Slider_Gain_LS;
            Button_Speaker_LS.Label_gain = Label_Gain_LS;

            Button_Speaker_RS.audioUid = _audioUid;
            Button_Speaker_RS.Slider_gain = Slider_Gain_RS;
            Button_Speaker_RS.Label_gain = Label_Gain_RS;

            Button_Speaker_LB.audioUid = _audioUid;
            Button_Speaker_LB.Slider_gain = Slider_Gain_LB;
            Button_Speaker_LB.Label_gain = Label_Gain_LB;

            Button_Speaker_RB.audioUid = _audioUid;
            Button_Speaker_RB.Slider_gain = Slider_Gain_RB;
            Button_Speaker_RB.Label_gain = Label_Gain_RB;

            Button_Speaker_C.audioUid = _audioUid;
            Button_Speaker_C.Slider_gain = Slider_Gain_C;
            Button_Speaker_C.Label_gain = Label_Gain_C;

            Button_Speaker_W.audioUid = _audioUid; 
            Button_Speaker_W.Slider_gain = Slider_Gain_W;
            Button_Speaker_W.Label_gain = Label_Gain_W;
        }

        private void VirtualSpeakerShifterControl_Loaded(object sender, RoutedEventArgs e)
        {
            RefreshAllControls();
        }

        private void VirtualSpeakerShifterControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops the spin so that no more OnSpin calls are queued for a control that has left
            // the tree.
            SetSpinTimer(false, spinInterval);
        }

        public void RefreshAllControls()
        {
            int val = 0;
            //status
            if (_sdkService.GetProperty(_audioUid, propertyName_VSS_Enable, out val))
            {
                Btn_Enable.IsChecked = (val == 1);
            }

            // Setting IsChecked from code does not raise Click, so Button_DragMode_Click does not
            // run here and the spin timer's state is left as it is.
            switch (dragMode)
            {
                case DragMode.Clockwise:
                    RadioButton_Clockwise.IsChecked = true;
                    break;

                case DragMode.CounterClockwise:
                    RadioButton_CounterClockwise.IsChecked = true;
                    break;

                case DragMode.ManualClockwise:
                    RadioButton_ManualClockwise.IsChecked = true;
                    break;

                case DragMode.Manual:
                    RadioButton_Manual.IsChecked = true;
                    break;
            }

            // Runs OnLoad on each of the eight speaker buttons; each button holds its own endpoint
            // Guid from the constructor.
            Button_Speaker_L.OnLoad();
            Button_Speaker_R.OnLoad();
            Button_Speaker_LS.OnLoad();
            Button_Speaker_RS.OnLoad();
            Button_Speaker_LB.OnLoad();
            Button_Speaker_RB.OnLoad();
            Button_Speaker_C.OnLoad();
            Button_Speaker_W.OnLoad();
        }

        public void InitPropertyNames()
        {
            // Seventeen names: the enable flag, then eight angle names and eight distance names.
            propertyNames.Add(propertyName_VSS_Enable);
            propertyNames.Add("SS_LF_ANGLE");
            propertyNames.Add("SS_RF_ANGLE");
            propertyNames.Add("SS_LS_ANGLE");
            propertyNames.Add("SS_RS_ANGLE");
            propertyNames.Add("SS_LB_ANGLE");
            propertyNames.Add("SS_RB_ANGLE");
            propertyNames.Add("SS_C_ANGLE");
            propertyNames.Add("SS_LFE_ANGLE");

            propertyNames.Add("SS_LF_DIST");
            propertyNames.Add("SS_RF_DIST");
            propertyNames.Add("SS_LS_DIST");
            propertyNames.Add("SS_RS_DIST");
            propertyNames.Add("SS_LB_DIST");
            propertyNames.Add("SS_RB_DIST");
            propertyNames.Add("SS_C_DIST");
            propertyNames.Add("SS_LFE_DIST");
        }

        private void Btn_Enable_Click(object sender, RoutedEventArgs e)
        {
            int enable = (Btn_Enable.IsChecked == true) ? 1 : 0;
            this._sdkService.SetProperty(_audioUid, propertyName_VSS_Enable, enable);
            // The timer only matters in the two spin modes; in other modes toggling the effect
            // leaves the timer alone.
            if (enable == 1)
            {
                //only do spinning when effect is enabled: Manual is special case because no animation registered
                if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
                {
                    SetSpinTimer(true, spinInterval);
                }
            }
            else
            {
                if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
                {
                    SetSpinTimer(false, spinInterval);
                }
            }

            // Also sends the enable state, as byte 0 or 1, through SetHIDStatusByAudioUid under
            // the same property name.
            DriverInstance.getInstance().SetHIDStatusByAudioUid(
                                            _audioUid, propertyName_VSS_Enable, (byte)enable);
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            //set all to zero
            Button_Speaker_L.OnDefault();
            Button_Speaker_R.OnDefault();
            Button_Speaker_LS.OnDefault();
            Button_Speaker_RS.OnDefault();
            Button_Speaker_LB.OnDefault();
            Button_Speaker_RB.OnDefault();
            Button_Speaker_C.OnDefault();
            Button_Speaker_W.OnDefault();

            // Calls the mode handler directly with the Manual radio button as sender, so its Tag
            // selects Manual and the timer stops; that handler does not use the null event args.
            // Calling it directly does not check the radio button, hence the next line.
            this.Button_DragMode_Click(RadioButton_Manual, null);
            RadioButton_Manual.IsChecked = true;
        }

        private void Button_DragMode_Click(object sender, RoutedEventArgs e)
        {
            // The Tag text is parsed as an int and cast with no range check; a number outside 0 to
            // 3 matches no branch here, so the timer stops.
            int mode = Convert.ToInt32((sender as RadioButton).Tag.ToString());
            dragMode = (DragMode)mode;
            Console.WriteLine("dragMode: {0}", dragMode.ToString());

            // Only the two spin modes start the timer, and only while the effect is enabled; any
            // other mode stops it.
            if ((dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise) && Btn_Enable.IsChecked == true)
            {
                SetSpinTimer(true, spinInterval);
            }
            else
            {
                SetSpinTimer(false, spinInterval);
            }
        }

        private void Button_Gain_Click(object sender, RoutedEventArgs e)
        {
            int val;
            // A Tag of 1 steps up; any other value steps down.
            int btnTyp = Convert.ToInt32((sender as Button).Tag.ToString());

            // Each speaker steps on its own, so one already at a limit stays put while the rest
            // still move. For example, with L at 4 and R at 2, Up leaves L at 4 and raises R to 3,
            // which narrows their gap.
            if (btnTyp == 1) //UP
            {
                //L
                val = Button_Speaker_L.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_L.Gain = ++val;
                }

                //R
                val = Button_Speaker_R.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_R.Gain = ++val;
                }

                //LS
                val = Button_Speaker_LS.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_LS.Gain = ++val;
                }

                //RS
                val = Button_Speaker_RS.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_RS.Gain = ++val;
                }

                //LB
                val = Button_Speaker_LB.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_LB.Gain = ++val;
                }

                //RB
                val = Button_Speaker_RB.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_RB.Gain = ++val;
                }

                //C
                val = Button_Speaker_C.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_C.Gain = ++val;
                }

                //W
                val = Button_Speaker_W.Gain;
                if (val < maxGain)
                {
                    Button_Speaker_W.Gain = ++val;
                }
            }
            else //DOWN
            {
                //L
                val = Button_Speaker_L.Gain;
                // Down mirrors Up: each speaker above -13 drops by one, and any speaker at the
                // floor is skipped.
                if (val > minGain)
                {
                    Button_Speaker_L.Gain = --val;
                }

                //R
                val = Button_Speaker_R.Gain;
                if (val > minGain)
                {
                    Button_Speaker_R.Gain = --val;
                }

                //LS
                val = Button_Speaker_LS.Gain;
                if (val > minGain)
                {
                    Button_Speaker_LS.Gain = --val;
                }

                //RS
                val = Button_Speaker_RS.Gain;
                if (val > minGain)
                {
                    Button_Speaker_RS.Gain = --val;
                }

                //LB
                val = Button_Speaker_LB.Gain;
                if (val > minGain)
                {
                    Button_Speaker_LB.Gain = --val;
                }

                //RB
                val = Button_Speaker_RB.Gain;
                if (val > minGain)
                {
                    Button_Speaker_RB.Gain = --val;
                }
                //C
                val = Button_Speaker_C.Gain;
                if (val > minGain)
                {
                    Button_Speaker_C.Gain = --val;
                }

                //W
                val = Button_Speaker_W.Gain;
                if (val > minGain)
                {
                    Button_Speaker_W.Gain = --val;
                }
            }
        }

        private void Speaker_Move(object sender, MouseEventArgs e)
        {
            if (isMouseDown == false)
            {
                return;
            }

            SpeakerButton button = (sender as SpeakerButton);

            int spkIndex = Convert.ToInt32(button.Tag.ToString());

            // The pointer's position in canvas coordinates: the button's Left and Top plus the
            // pointer's offset inside the button, so the clamping below works on the pointer and
            // not on the button's centre.
            double buttonCurLeft = Canvas.GetLeft(button) + e.GetPosition(button).X;
            double buttonCurTop = Canvas.GetTop(button) + e.GetPosition(button).Y;

            double dx = buttonCurLeft - CircleCenterX;
            double dy = buttonCurTop - CircleCenterY;
            double distance = Math.Sqrt(dx * dx + dy * dy);

            // Beyond the outer radius the offset is scaled back onto that circle. For example, a
            // pointer at (340,140) gives dx 200 and distance 200, so the scale is 0.7 and the
            // point becomes (280,140).
            if (distance > _outerCircleRadius)
            {
                double dScale = _outerCircleRadius / distance;

                buttonCurLeft = CircleCenterX + dx * dScale;
                buttonCurTop = CircleCenterY + dy * dScale;
            }
            else if (distance < _innerCircleRadius)
            {
                // A pointer exactly at the centre has no direction, so +x is used instead, which
                // avoids dividing by zero; with inner radius 80 this yields (220,140).
                if (distance == 0.0)
                {
                    dx = 1.0;
                    dy = 0.0;
                    distance = 1.0;
                }

                // Inside the inner radius the offset is pushed out to that circle. For example, a
                // pointer at (140,100) gives dy -40 and distance 40, so the scale is 2 and the
                // point becomes (140,60).
                double dScale = _innerCircleRadius / distance;

                buttonCurLeft = CircleCenterX + dx * dScale;
                buttonCurTop = CircleCenterY + dy * dScale;
            }

            button.Position = (new Point(buttonCurLeft, buttonCurTop));

            if(dragMode == DragMode.ManualClockwise)
            {
                // Angle is read after the new Position is assigned. dAngle is the saved angle
                // minus the current one, and DeltaAllSpkAngle subtracts it from every saved angle.
                // If the dragged speaker was saved at 30 and now reads 40, dAngle is -10 and every
                // speaker is set to its saved angle plus 10. Working from the mouse-down snapshot
                // means repeated move events do not pile up.
                int dAngle = speakerAngle[spkIndex] - button.Angle;

                DeltaAllSpkAngle(dAngle);
            }
        }

        private void Speaker_ButtonDown(object sender, MouseButtonEventArgs e)
        {
            Button button = (sender as Button);

            // The mouse is captured in every mode, so mouse-up can always release it. In the spin
            // modes the method then returns before isMouseDown is set, and moves are ignored.
            button.CaptureMouse();

            if (dragMode == DragMode.Clockwise || dragMode == DragMode.CounterClockwise)
            {
                //not allowed to change distance
                return;
            }
            else if (dragMode == DragMode.ManualClockwise)
            {
                // This uses the button's centre, while Speaker_Move uses the pointer's position.
                double buttonCurLeft = Canvas.GetLeft(button) + (button.ActualWidth / 2.0);
                double buttonCurTop = Canvas.GetTop(button) + (button.ActualHeight / 2.0);

                double dx = buttonCurLeft - CircleCenterX;
                double dy = buttonCurTop - CircleCenterY;
                double distance = Math.Sqrt(dx * dx + dy * dy);

                //coarse adjustment
                _outerCircleRadius = distance + 0.5;
                _innerCircleRadius = distance - 0.5;
                // The snapshot is retaken at every mouse-down, so each drag turns the speakers
                // relative to where they were when it began.
                SaveAllSpkAngle();
            }
            else if (dragMode == DragMode.Manual)
            {
                // Manual restores the 80 to 140 ring that a ManualClockwise drag may have
                // narrowed.
                _outerCircleRadius = OuterCircleRadius; //recover limit
                _innerCircleRadius = InnerCircleRadius;
            }

            // Lifts the dragged button above the others; mouse-up sets it back to 0.
            Panel.SetZIndex(button, 1);
            isMouseDown = true;
        }

        private void Speaker_ButtonUp(object sender, MouseButtonEventArgs e)
        {
            isMouseDown = false;

            Button button = (sender as Button);
            button.ReleaseMouseCapture();

            Panel.SetZIndex(button, 0);
        }

        private void SaveAllSpkAngle()
        {
            speakerAngle[0] = Button_Speaker_L.Angle;
            speakerAngle[1] = Button_Speaker_R.Angle;
            speakerAngle[2] = Button_Speaker_LS.Angle;
            speakerAngle[3] = Button_Speaker_RS.Angle;
            speakerAngle[4] = Button_Speaker_LB.Angle;
            speakerAngle[5] = Button_Speaker_RB.Angle;
            speakerAngle[6] = Button_Speaker_C.Angle;
            speakerAngle[7] = Button_Speaker_W.Angle;
        }

        /// <summary>
        /// Every speaker gets its snapshot angle minus the same delta; the results are not wrapped
        /// into -180 to 180 here.
        /// </summary>
        private void DeltaAllSpkAngle(int deltaAngle)
        {
            Button_Speaker_L.Angle = speakerAngle[0] - deltaAngle;
            Button_Speaker_R.Angle = speakerAngle[1] - deltaAngle;
            Button_Speaker_LS.Angle = speakerAngle[2] - deltaAngle;
            Button_Speaker_RS.Angle = speakerAngle[3] - deltaAngle;
            Button_Speaker_LB.Angle = speakerAngle[4] - deltaAngle;
            Button_Speaker_RB.Angle = speakerAngle[5] - deltaAngle;
            Button_Speaker_C.Angle = speakerAngle[6] - deltaAngle;
            Button_Speaker_W.Angle = speakerAngle[7] - deltaAngle;
        }

        private void SetSpinTimer(bool monitor, int updateInterval = spinInterval)
        {
            // Change(-1,-1) stops the old timer from firing before the reference is dropped;
            // without it the old and new timers would both post spins.
            spinTimer?.Change(-1, -1);
            this.spinTimer = null;
            if (monitor)
            {
                // Due time 0 makes the first step run at once, then once every updateInterval ms.
                // Each step moves the speaker buttons, so it runs on the UI thread.
                this.spinTimer = new System.Threading.Timer((obj) =>
                {
                    // The callback runs on a pool thread. An OnSpin that is already queued can
                    // still run after the timer stops, and it reads dragMode again, so it does
                    // nothing once a non-spin mode is chosen.
                    this.Dispatcher.BeginInvoke(new Action(this.OnSpin));
                }, this, 0, updateInterval);
            }
        }

        /// <summary>
        /// Each call steps all eight angles by 2 degrees in the current spin direction and wraps
        /// them; in the other modes it does nothing.
        /// </summary>
        private void OnSpin()
        {
            //UI_clockwise
            if (dragMode == DragMode.Clockwise)
            {
                int angle = Button_Speaker_L.Angle;
                angle += spinStepAngle;
                // Wraps past 180. For example, 180 + 2 = 182 becomes -178, so an angle starting
                // within (-180, 180] stays there.
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_L.Angle = angle;

                //R
                angle = Button_Speaker_R.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_R.Angle = angle;

                //LS
                angle = Button_Speaker_LS.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_LS.Angle = angle;

                //RS
                angle = Button_Speaker_RS.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_RS.Angle = angle;

                //LB
                angle = Button_Speaker_LB.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_LB.Angle = angle;

                //RB
                angle = Button_Speaker_RB.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_RB.Angle = angle;

                //C
                angle = Button_Speaker_C.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_C.Angle = angle;

                //W
                angle = Button_Speaker_W.Angle;
                angle += spinStepAngle;
                if (angle > 180) //normalization
                {
                    angle -= 360;
                }
                Button_Speaker_W.Angle = angle;
            }
            else if (dragMode == DragMode.CounterClockwise)
            {
                int angle = Button_Speaker_L.Angle;
                angle -= spinStepAngle;
                // Wraps past -180. For example, -180 - 2 = -182 becomes 178, so an angle starting
                // within [-180, 180) stays there.
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_L.Angle = angle;

                //R
                angle = Button_Speaker_R.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_R.Angle = angle;

                //LS
                angle = Button_Speaker_LS.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_LS.Angle = angle;

                //RS
                angle = Button_Speaker_RS.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_RS.Angle = angle;

                //LB
                angle = Button_Speaker_LB.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_LB.Angle = angle;

                //RB
                angle = Button_Speaker_RB.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_RB.Angle = angle;

                //C
                angle = Button_Speaker_C.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_C.Angle = angle;

                //W
                angle = Button_Speaker_W.Angle;
                angle -= spinStepAngle;
                if (angle < -180) //normalization
                {
                    angle += 360;
                }
                Button_Speaker_W.Angle = angle;
            }
        }
    }
}
