/*
 * Overlay control whose code-behind only loads its XAML; GuideWindow shows and hides it and
 * toggles its Rect_Switch, Rect_Frame, Rect_ReCenter and Img_Wave highlights per step.
 */
using NAudio.CoreAudioApi;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.Driver;
using System.IO.Pipes;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.EffectControls.HeadTracking
{
    /// <summary>
    /// Interaction logic for HeadTrackingGuideControl.xaml
    /// </summary>
    public partial class HeadTrackingGuideControl : UserControl
    {
        public HeadTrackingGuideControl()
        {
            InitializeComponent();
        }
    }
}
