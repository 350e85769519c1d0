/*
 * Keeps one speaker channel's angle and distance on the audio device in step with where its button
 * sits around the point (140,140). Tag holds the channel index, which picks the property names,
 * the default angle and the rotation offset. Setting Position derives both angle and gain from the
 * point and writes both to the device. Setting Angle or Gain places the button from the stored
 * pair and writes only that value. Slider_gain and Label_gain must be assigned before any of these
 * run.
 */
using static Zalrerel.VelvoniaSDK;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.Profiles;

namespace ElmeZa.UI.EffectControls
{
    public class SpeakerButton : Button
    {
        private readonly VelvoniaSdkService _sdkService;
        private Guid _audioUid;

        // 對應滑桿,產生標籤
        private Slider _slider_gain;
        private Label _label_gain;

        //圓圈參數及起點位置
        private Point _position;

        /// <summary>
        /// GUI angle in degrees, as Atan2 gives it in canvas coordinates: 0 points right, and
        /// because y grows downward, positive angles turn clockwise.
        /// </summary>
        private int _angle;        
        private const double CircleCenterX = 140.0;
        private const double CircleCenterY = 140.0;
        /// <summary>
        /// Together these bound the ring the button moves on: the outer edge maps to minGain -13
        /// and the inner edge to maxGain 4.
        /// </summary>
        private const double OuterCircleRadius = 140.0; // 140px
        private const double InnerCircleRadius = 80.0;  // 80px
        private double _outerCircleRadius;
        private double _innerCircleRadius;

        // 聲道旋轉角對應聲道物件角度參數
        private string[] propertyName_SpkAngle = { "SS_LF_ANGLE", "SS_RF_ANGLE", "SS_LS_ANGLE", "SS_RS_ANGLE", "SS_LB_ANGLE", "SS_RB_ANGLE", "SS_C_ANGLE", "SS_LFE_ANGLE" };
        private string[] propertyName_SpkDist = { "SS_LF_DIST", "SS_RF_DIST", "SS_LS_DIST", "SS_RS_DIST", "SS_LB_DIST", "SS_RB_DIST", "SS_C_DIST", "SS_LFE_DIST" };
        /// <summary>
        /// Indexed by the Tag channel index, in the same order as both property name arrays;
        /// RotateOffset is added to the angle to turn the button's image.
        /// </summary>
        private int[] DefaultSpkAngle = { -45, 45, -90, 90, -135, 135, 0, 15 };
        private double[] RotateOffset = { 135.0, 45.0, 180.0, 0.0, -135.0, -45.0, 90.0, 75.0 };

        // 聲道距離物件對應聲道距離參數表
        const int maxGain = 4;
        const int minGain = -13;
        /// <summary>
        /// Maps a gain to the device's distance value; SetSpkGain looks it up by key and OnLoad
        /// searches it by value.
        /// </summary>
        private Dictionary<int, int> dicGainDistance = ProfileHelper.GainDistance;

        /// <summary>
        /// Starting gain; OnDefault and a failed distance read also set -4.
        /// </summary>
        private int _gain = -4;

        public SpeakerButton()
        {
            _sdkService = DriverInstance.getInstance().VelvoniaSdkService;
        }

        public Guid audioUid { get => _audioUid; set => _audioUid = value; }
        public Slider Slider_gain { get => _slider_gain; set => _slider_gain = value; }
        public Label Label_gain { get => _label_gain; set => _label_gain = value; }
        public Point Position
        {
            get => _position;
            set
            {
                _position = value;
                OnPositionChanged();
            }
        }
        public int Gain
        {
            get => _gain;
            set
            {
                _gain = value;
                // The move and the device write are queued on the dispatcher, so they run after
                // the setter returns and use whatever _angle holds by then.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnGainChanged();
                }));
            }
        }

        public int Angle
        {
            get => _angle;
            set
            {
                _angle = value;
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    OnAngleChanged();
                }));
            }
        }


        public void OnLoad()
        {
            // Tag must hold an integer from 0 to 7, or the parse or the array lookups throw.
            int SpkIndex = Convert.ToInt32(Tag.ToString());
            int spk_angle;
            // A read angle becomes the GUI angle by subtracting 270, while a failed read uses the
            // default minus 90; for the left-front channel, -45 gives -135.
            if (!_sdkService.GetProperty(_audioUid, this.propertyName_SpkAngle[SpkIndex], out spk_angle))
                Angle = DefaultSpkAngle[SpkIndex] - 90;                
            else
                Angle = spk_angle - 180 - 90;

            int spk_dist;
            if (!_sdkService.GetProperty(_audioUid, this.propertyName_SpkDist[SpkIndex], out spk_dist))
            {
                Gain = -4;
                return;
            }
   
            // Reverse lookup: takes the first gain whose distance equals spk_dist, and the gain
            // stays 0 if none matches.
            int gain = 0;
            // 迴圈遍歷字典
            foreach (var item in dicGainDistance)
            {
                // 如果找到索引為 spk_dist 的值
                if (item.Value == spk_dist)
                {
                    // 將對應的鍵保存
                    gain = item.Key;
                    break; // 退出迴圈
                }
            }
            Gain = gain;
        }

        public void OnDefault()
        {
            int SpkIndex = Convert.ToInt32(Tag.ToString());
            Angle = DefaultSpkAngle[SpkIndex] - 90;
            Gain = -4;
        }
        private void SetSpkAngle(int angle)
        {
            int SpkIndex = Convert.ToInt32(Tag.ToString());

            // Adds 270 to the GUI angle, then wraps at most once; a GUI angle of 120 gives 390,
            // which is sent as 30.
            int value = angle + 90 + 180;
            if (value > 360)
            {
                value -= 360;
            }
            else if (value < -360)
            {
                value += 360;
            }

            _sdkService.SetProperty(_audioUid, propertyName_SpkAngle[SpkIndex], value);

        }
        private void SetSpkGain(int gain)
        {
            int SpkIndex = Convert.ToInt32(Tag.ToString());

            int value;
            // A gain with no table entry sends -4 as the distance value.
            if (!dicGainDistance.TryGetValue(gain, out value))
                value = -4;

            _sdkService.SetProperty(_audioUid, propertyName_SpkDist[SpkIndex], value);
        }

        public void OnPositionChanged()
        {
            int SpkIndex = Convert.ToInt32(Tag.ToString());
            // Position is the button's centre, so half its size is subtracted to get the top-left
            // corner.
            double spkLeft = _position.X - ActualWidth / 2;
            double spkTop = _position.Y - ActualHeight / 2;

            Canvas.SetLeft(this, spkLeft);
            Canvas.SetTop(this, spkTop);

            // This is the offset from the circle centre; a point straight below the centre gives
            // Atan2 = 90 degrees.
            double spkX = spkLeft + ActualWidth / 2 - CircleCenterX;
            double spkY = spkTop + ActualHeight / 2 - CircleCenterY;
            double angleRad = Math.Atan2(spkY, spkX);

            // Writes the field, not Angle, so OnAngleChanged is not queued and the button is not
            // moved a second time.
            _angle = (int)Math.Round(angleRad * 180 / Math.PI);

            // 設定聲道揚聲器 GUI 的旋轉角度
            double rotateAngle = _angle + RotateOffset[SpkIndex];
            // If the template has no RotateTransform named RotateAngle, the image is simply not
            // turned.
            if (Template.FindName("RotateAngle", this) is RotateTransform transform)
            {
                transform.Angle = rotateAngle;
            }

            double distance = Math.Sqrt((spkX * spkX) + (spkY * spkY));
            // Writing the field rather than Gain keeps OnGainChanged from repositioning the
            // button; only the slider and label are updated.
            _gain = ConvertDistanceToGain(distance);
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Slider_gain.Value = _gain;
                Label_gain.Content = _gain.ToString();
            }));

            Console.WriteLine("OnPositionChanged() Spk: {0}, Angle: {1}, Gain: {2}", Name, _angle, _gain);
            SetSpkAngle(_angle);
            SetSpkGain(_gain);
        }

        public void OnGainChanged()
        {
            Console.WriteLine("OnGainChanged() Spk: {0}, Gain: {1}", Name, _gain);

            int index = Convert.ToInt32(Tag.ToString());

            // Places the button on the ray at the current _angle, at the radius this gain maps to.
            double distance = ConvertGainToDistance(_gain);

            Point position = GetPosByDistanceDegree(distance, _angle);

            double spkLeft = position.X - ActualWidth / 2;
            double spkTop = position.Y - ActualHeight / 2;


            Canvas.SetLeft(this, spkLeft);
            Canvas.SetTop(this, spkTop);

            // 更新 slider and value label
            Dispatcher.BeginInvoke(new Action(() =>
            {
                Slider_gain.Value = _gain;
                Label_gain.Content = _gain.ToString();
            }));

            SetSpkGain(_gain);
        }
        public void OnAngleChanged()
        {
            Console.WriteLine("OnAngleChanged() Spk: {0}, Angle: {1}", Name, _angle);
            int index = Convert.ToInt32(Tag.ToString());

            double distance = ConvertGainToDistance(_gain);

            Point position = GetPosByDistanceDegree(distance, _angle);

            double spkLeft = position.X - ActualWidth / 2;
            double spkTop = position.Y - ActualHeight / 2;
            Canvas.SetLeft(this, spkLeft);
            Canvas.SetTop(this, spkTop);

            
            double rotateAngle = _angle + RotateOffset[index];
            // 設定聲道揚聲器 GUI 的旋轉角度
            if (Template.FindName("RotateAngle", this) is RotateTransform transform)
            {
                transform.Angle = rotateAngle;
            }

            SetSpkAngle(_angle);
        }


        private Point GetPosByDistanceDegree(double distance, double angle)
        {
            // Converts polar values to canvas coordinates around (140,140); with y pointing down,
            // 90 degrees lies below the centre.
            double angleRad = angle * Math.PI / 180.0;
            double offsetX = distance * Math.Cos(angleRad);
            double offsetY = distance * Math.Sin(angleRad);
            return new Point(offsetX + CircleCenterX, offsetY + CircleCenterY);
        }

        private int ConvertDistanceToGain(double distance)
        {
            // Points inside the inner circle or beyond the outer one are first clamped onto the
            // ring.
            if (distance < InnerCircleRadius)
            {
                distance = InnerCircleRadius;
            }

            if (distance > OuterCircleRadius)
            {
                distance = OuterCircleRadius;
            }

            // 根據比例換算到 gain
            double convertData = (distance - OuterCircleRadius) / -(OuterCircleRadius - InnerCircleRadius);
            int gain = (int)Math.Round(minGain + (convertData * (maxGain - minGain)));

            return gain;
        }

        private double ConvertGainToDistance(int gain)
        {
            if (gain < minGain)
            {
                gain = minGain;
            }

            if (gain > maxGain)
            {
                gain = maxGain;
            }

            // 根據比例換算到 distance
            double convertData = (gain - minGain) / (double)(maxGain - minGain);
            // Reverse map, rounded to whole pixels: gain -4 moves 9/17 of the 60 px inward, and
            // 140 - 31.76 rounds to 108.
            double distance = Math.Round(OuterCircleRadius + (convertData * -(OuterCircleRadius - InnerCircleRadius)));

            return distance;
        }
    }
}
