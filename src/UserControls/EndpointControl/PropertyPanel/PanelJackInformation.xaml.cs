/*
 * Shows identity details for one audio endpoint. These are its display names, exposed through the
 * control's own DataContext, an icon chosen from its jack type, and a badge showing whether it is
 * the default multimedia or communication device. On load the jack icon is set once and the badge
 * is read from the SDK; UpdateUI repeats only the badge refresh. Label resizes turn a marquee on
 * or off depending on whether the label is wider than its parent canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static Zalrerel.VelvoniaSDK;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;

namespace ElmeZa.UI.UserControls.EndpointControl.PropertyPanel
{
    /// <summary>
    /// PanelJackInformation.xaml 的互動邏輯
    /// </summary>
    public partial class PanelJackInformation : UserControl
    { 
        private readonly JackDeviceInfo _jackDev;
        private readonly VelvoniaSdkService _sdkService;

        /// <summary>
        /// Copied once from the endpoint in the constructor and exposed for binding. They raise no
        /// change notification.
        /// </summary>
        public string displayName { get; set; }
        public string controllerDisplayName { get; set; }
        public PanelJackInformation(JackDeviceInfo jackDev)
        {
            this._sdkService = DriverInstance.getInstance().VelvoniaSdkService;

            this.InitializeComponent();

            this.DataContext = this; /// 這會導致整個context都會被自己影響 有點危險

            this._jackDev = jackDev;

            displayName = _jackDev.displayName;
            controllerDisplayName = _jackDev.controllerDisplayName;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The jack icon is set only here; later UpdateUI calls refresh just the default-device
            // badge.
            this.InitJackIcon();
            this.UpdateUI();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        public void UpdateUI()
        {
            RefreshDefaultDeviceIcon();
        }

        private void InitJackIcon()
        {
            /// 新版且舊版的引擎會有bug導致有些預設裝置比例為0.這種情農視為預設為Speaker與Microphone
            if (this._jackDev.jackType != CmJackType.CJT_Unknown)
            {
                // Several jack types share one icon resource. Unlisted types leave Source
                // unchanged, and a missing resource makes TryFindResource return null, which
                // clears the image.
                switch (this._jackDev.jackType)
                {
                    case CmJackType.CJT_Speaker:
                    case CmJackType.CJT_SpeakerQuarter:
                    case CmJackType.CJT_DesktopSpeaker:
                    case CmJackType.CJT_EchoSuppressingSpeakerphone:
                    case CmJackType.CJT_SpeakerPhone:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackSpeaker"));
                    break;
                    case CmJackType.CJT_Headphone:
                    case CmJackType.CJT_FrontHeadphone:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackHeadphone"));
                    break;
                    case CmJackType.CJT_Headset:
                    case CmJackType.CJT_CommunicationSpeaker:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackHeadset"));
                    break;
                    case CmJackType.CJT_Microphone:
                    case CmJackType.CJT_DesktopMicrophone:
                    case CmJackType.CJT_FrontMic:
                    case CmJackType.CJT_MicrophoneArray:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackMicrophone"));
                    break;
                    case CmJackType.CJT_SPDIF:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackDigital"));
                    break;
                    case CmJackType.CJT_Line:
                    case CmJackType.CJT_AUX:
                    case CmJackType.CJT_SPDIFInRCA:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackLineIn"));
                    break;
                    case CmJackType.CJT_HDMI:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackHDMI"));
                    break;
                    case CmJackType.CJT_CDPlayer:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_CDPlayer"));
                    break;
                    case CmJackType.CJT_StereoMix:
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackStereoMix"));
                    break;
                    default:
                    break;
                }
            }
            else
            {
                // An unknown jack type falls back by data flow: capture shows the microphone icon,
                // anything else the speaker icon.
                if (this._jackDev.dataFlow == CmDataFlow.CDF_Capture)
                {
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackMicrophone"));
                }
                else
                {
                    Img_JackIcon.Source = ((ImageSource)this.TryFindResource("Img_JackSpeaker"));
                }
            }

            // The key uses the enum name, so CJT_HDMI looks up ToolTip_Icon_CJT_HDMI. It is set
            // for Unknown too, and is null when no such resource exists.
            Img_JackIcon.ToolTip = this.TryFindResource($"ToolTip_Icon_{this._jackDev.jackType}");
        }

        public void RefreshDefaultDeviceIcon()
        {
            // 0 means not default, 1 default multimedia device, 2 default communication device. It
            // stays 0 when the SDK call fails.
            int TypeOfDefault = 0;

            /// 先讀取default device的資訊
            if (this._sdkService.GetProperty(
                this._jackDev.audEndptUID,
                "DefaultDevice",
                out int[] outDat,
                new CmDefaultRole[] {
                    CmDefaultRole.CDR_Multimedia, ///runtimeSetting.IsDefaultDevice
                    CmDefaultRole.CDR_Communication ///runtimeSetting.IsDefaultDeviceCommunication
            }))
            {
                /// 我不知道這個值是CM-Tuning出來是要怎用 導致早期的版本bug很多
                /// 導致需要過度處理 未來引擎修好應該就可以回歸到理論值
                /// 理論上這些判斷都不應該多此一舉【預期引擎已經修好】
                if (outDat[1] == 1)
                {
                    TypeOfDefault = 2;
                }
                // outDat follows the role array order, multimedia then communication. Because this
                // check runs last, multimedia wins: flags {1,1} give 1, and {0,1} give 2.
                if (outDat[0] == 1) /// 如果目前這個值與global既有設定的值相符
                {
                    TypeOfDefault = 1;
                }
            }

            // Invoke rather than BeginInvoke, so the badge is updated before this method returns;
            // a non-UI caller blocks until then.
            this.Dispatcher.Invoke(new Action(() =>
            {
                if (TypeOfDefault == 0) /// 若都不是default
                {
                    Img_DefaultDevice.Visibility = Visibility.Hidden;
                }
                else if (TypeOfDefault == 1)
                {
                    Img_DefaultDevice.Visibility = Visibility.Visible;
                    Img_DefaultDevice.Source = ((ImageSource)this.TryFindResource($"Img_DefaultDevice"));
                }
                else if (TypeOfDefault == 2)
                {
                    Img_DefaultDevice.Visibility = Visibility.Visible;
                    Img_DefaultDevice.Source = ((ImageSource)this.TryFindResource($"Img_DefaultCommunicationDevice"));
                }
            }));
        }


        /// 從GUI自動偵測 只要SIZE改變 就會作用
        private void Label_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Labels not inside a Canvas are ignored. Otherwise a label 180 wide in a canvas 150
            // wide passes true to MarqueeAnimation, and one 120 wide passes false.
            Label label = sender as Label;

            Canvas parent = label.Parent as Canvas;

            if (parent != null)
            {
                UIEffect.MarqueeAnimation(label.ActualWidth > parent.Width, label);
            }
            else
            {
                return;
            }
        }
    }
}
