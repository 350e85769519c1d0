/*
 * Hosts one audio endpoint's card on the main window's canvas. It builds the endpoint's property
 * panels when loaded and removes them when unloaded. The window pushes fresh data into each panel
 * through the Refresh methods, which marshal the work onto the UI thread. Buttons open LED and
 * jack-setting sub-windows or hide the card. Dragging the header area moves the card horizontally,
 * reports its displacement so the window can reorder cards, and asks the window to realign them on
 * release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ElmeZa.UI.ControlWindow;
using ElmeZa.UI.ControlWindow.Content;
using ElmeZa.UI.ControlWindow.Content.LED;
using ElmeZa.UI.Driver;
using ElmeZa.UI.Driver.DeviceInfo;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.EndpointControl;

public partial class EndpointConsole : UserControl
{
    /// <summary>
    /// Endpoint data handed in at construction and assigned nowhere else; every panel is built from
    /// it.
    /// </summary>
    private JackDeviceInfo _devInfo;
    private VelvoniaSdkService _sdkService;
    private PropertyPanel.PanelBattery _panelBattery;
    private PropertyPanel.PanelJackInformation _panelJackInformation;
    private PropertyPanel.PanelSession _panelSession;
    private PropertyPanel.PanelVolume _panelVolume;
    private PropertyPanel.PanelPeakMeter _panelPeakMeter;
    private PropertyPanel.PanelEffect _panelEffect;
    private PropertyPanel.PanelBalance _panelBalance;
    private PropertyPanel.PanelMute _panelMute;

    /// <summary>
    /// Looked up on each access from the window that currently hosts the card, so it only works
    /// while the card sits in a MainWindow's visual tree.
    /// </summary>
    private MainWindow MW => (MainWindow)Window.GetWindow(this);

    #region
    public int orderInCanvas { get; set; }
    #endregion

    public JackDeviceInfo devInfo => _devInfo;

    public bool isShow { get; set; }


    /// <summary>
    /// Only records the endpoint and decides the dongle border; the panels are built later, in the
    /// Loaded handler.
    /// </summary>
    public EndpointConsole(JackDeviceInfo devInfo)
    {
        _devInfo = devInfo;
        _sdkService = DriverInstance.getInstance().VelvoniaSdkService;

        InitializeComponent();

        //Show CM Dongle icon
        if (devInfo.string50 == string.Empty && devInfo.licenseCategoryList.Count <= 1) {
            // This visibility matters beyond looks: InitAllPanel reads it to decide whether four
            // of the panels show their gaming border.
            this.Border_IsCMDevice.Visibility = Visibility.Collapsed;
        }
    }

    private void EndpointConsole_Loaded(object sender, RoutedEventArgs e)
    {
        // Panels are created on every load and removed on every unload, so a card that is loaded
        // again gets a fresh set.
        InitAllPanel();
    }

    private void EndpointConsole_Unloaded(object sender, RoutedEventArgs e)
    {
        UninitAllPanel();
    }

    private void Button_DeviceRemove_Click(object sender, RoutedEventArgs e)
    {
        MW.ShowDevice(false, devInfo.audEndptUID);
    }

    private void Button_LEDControl_Click(object sender, RoutedEventArgs e)
    {
        LEDControl ledControl = new LEDControl(_devInfo);
        MW.OpenSubWindow(ledControl);
    }

    private void Button_JackSetting_Click(object sender, RoutedEventArgs e)
    {
        JackSetting jackSettingWindow = new JackSetting(_devInfo);
        MW.OpenSubWindow(jackSettingWindow);
    }

    #region Refresh
    private void InitAllPanel()
    {
        _panelBattery = new PropertyPanel.PanelBattery(_devInfo.HeadTrackingHIDGuid);
        Grid_PanelBattery.Children.Add(_panelBattery);

        _panelJackInformation = new PropertyPanel.PanelJackInformation(_devInfo);
        Grid_PanelJackInformation.Children.Add(_panelJackInformation);

        _panelSession = new PropertyPanel.PanelSession(_devInfo.audEndptUID);
        Grid_PanelSession.Children.Add(_panelSession);

        _panelVolume = new PropertyPanel.PanelVolume(_devInfo.audEndptUID);
        Grid_PanelVolume.Children.Add(_panelVolume);

        // The second argument is true for endpoints with at most one channel, e.g. channelCount 1
        // or 0.
        _panelPeakMeter = new PropertyPanel.PanelPeakMeter(
            _devInfo.dataFlow,
            _devInfo.channelCount <= 1,
            _devInfo.audEndptUID);
        Grid_PanelPeakMeter.Children.Add(_panelPeakMeter);

        _panelEffect = new PropertyPanel.PanelEffect(_devInfo);
        _panelEffect.HorizontalAlignment = HorizontalAlignment.Right;
        Grid_PanelEffect.Children.Add(_panelEffect);

        _panelBalance = new PropertyPanel.PanelBalance(_devInfo.channelCount, _devInfo.audEndptUID);
        Grid_PanelBalance.Children.Add(_panelBalance);
        // A volume minimize resets the balance slider to centre; this subscription is undone in
        // UninitAllPanel before the balance panel is cleared.
        _panelVolume.VolMinimizeTriggered += _panelBalance.VolMinimizeTriggered;

        _panelMute = new PropertyPanel.PanelMute(_devInfo.dataFlow, _devInfo.audEndptUID);
        Grid_PanelMute.Children.Add(_panelMute);

        //set CM Device only panel status.
        if (this._devInfo.CmLEDGuid == Guid.Empty) {
            // The LED button stays visible only when the endpoint reports a non-empty LED GUID.
            this.Button_LEDControl.Visibility = Visibility.Collapsed;
        }

        // Mirrors the dongle border decided in the constructor onto the session, effect, balance
        // and volume panels.
        var bShowGamingBorder = this.Border_IsCMDevice.Visibility == Visibility.Visible ? true : false;
        this._panelSession.ShowGamingBorder(bShowGamingBorder);
        this._panelEffect.ShowGamingBorder(bShowGamingBorder);
        this._panelBalance.ShowGamingBorder(bShowGamingBorder);
        this._panelVolume.ShowGamingBorder(bShowGamingBorder);
    }

    private void UninitAllPanel()
    {
        Grid_PanelBattery.Children.Clear();
        Grid_PanelJackInformation.Children.Clear();
        Grid_PanelSession.Children.Clear();
        Grid_PanelVolume.Children.Clear();
        Grid_PanelPeakMeter.Children.Clear();
        Grid_PanelEffect.Children.Clear();

        // Detach before clearing so the volume panel stops calling into a balance panel that has
        // left the layout.
        _panelVolume.VolMinimizeTriggered -= _panelBalance.VolMinimizeTriggered;
        Grid_PanelBalance.Children.Clear();

        Grid_PanelMute.Children.Clear();
    }

    /// <summary>
    /// The null check skips calls that arrive before Loaded has built the panel. InvokeAsync lets
    /// any thread call this method, and the update runs later on the UI thread. The other Refresh
    /// methods follow the same pattern.
    /// </summary>
    public void RefreshPanelBattery()
    {
        if (_panelBattery != null) {
            Dispatcher.InvokeAsync(() =>
            {
                this._panelBattery.UpdateUI();
            });
        }
    }

    public void RefreshPanelJackInformation()
    {
        if (_panelJackInformation != null) {
            Dispatcher.InvokeAsync(() =>
            {
                _panelJackInformation.UpdateUI();
            });
        }
    }

    public void RefreshPanelSession()
    {
        if (_panelSession != null) {
            Dispatcher.InvokeAsync(() =>
            {
                _panelSession.UpdateUI();
            });
        }
    }

    public void RefreshPanelVolume()
    {
        if (_panelVolume != null) {
            Dispatcher.InvokeAsync(() =>
            {
                this._panelVolume.UpdateUI();
            });
        }
    }

    public void RefreshPanelMute()
    {
        if (_panelMute != null) {
            Dispatcher.InvokeAsync(() =>
            {
                _panelMute.UpdateUI();
            });
        }
    }

    public void RefreshPanelEffect(string propName)
    {
        if (_panelEffect != null) {
            Dispatcher.InvokeAsync(() =>
            {
                _panelEffect.UpdateUI(propName);
            });
        }
    }

    public void RefreshLang()
    {
        if (_panelEffect != null) {
            Dispatcher.InvokeAsync(() =>
            {
                _panelEffect.RefreshLang();
            });
        }
    }
    #endregion

    #region Drag Event
    /// <summary>
    /// Drag state: set on left button down, read by mouse move and cleared on button up.
    /// </summary>
    private bool isMouseDown = false;
    private double startPosition;
    private int grabOffset;

    /// <summary>
    /// grabOffset is the grab point's X inside the card. Subtracting it keeps the grabbed point
    /// under the cursor, e.g. grab at X=30 and cursor now at X=42 moves the card 12 right.
    /// </summary>
    private void Grid_DragArea_PreviewMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
        if (isMouseDown) {
            Canvas.SetLeft(this, Canvas.GetLeft(this) + e.GetPosition(this).X - grabOffset);
            // Reports the total horizontal displacement since the drag began, so the window can
            // work out the card's new order; e.g. a start at 200 and a current left of 260 reports
            // 60.
            MW.OnEndpointConsoleOrderChanged(this, Canvas.GetLeft(this) - startPosition);
            Console.WriteLine($"MouseMove: {Canvas.GetLeft(this) - startPosition}");
        }
    }

    private void Grid_DragArea_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        (sender as Grid).CaptureMouse();
        // Mouse capture keeps move and up events arriving at the drag grid even when the cursor
        // leaves it. The start X is kept to measure displacement.
        startPosition = Canvas.GetLeft(this);
        Console.WriteLine($"startPosition: X:{startPosition}");
        // Raises the card above its siblings while it is dragged; the release handler resets it to
        // 0.
        Panel.SetZIndex(this, 1);

        System.Windows.Point p = e.GetPosition(this);
        // The grab X is rounded to a whole pixel, e.g. 30.6 becomes 31.
        grabOffset = Convert.ToInt32(p.X);

        MW.OnEndpointConsoleMoved();
        isMouseDown = true;
    }

    private void Grid_DragArea_PreviewMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        isMouseDown = false;
        (sender as Grid).ReleaseMouseCapture();
        Panel.SetZIndex(this, 0);
        MW.AlignConsole();
    }
    #endregion
}
