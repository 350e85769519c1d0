/*
 * Hue/saturation picker surface that paints a bitmap where x runs through hue 0–360 and y runs
 * from full saturation at the top toward zero at the bottom, all at lightness 0.5. The picked
 * colour is exposed through the two-way SelectedColor dependency property. A click or drag
 * converts the pointer position to a colour with the same mapping and places the crosshair there.
 * A colour set from outside moves the crosshair back to its spot via
 * ColorHelper.RgbToCanvasCoordinates. The bitmap is rebuilt on load and on every size change so it
 * always fills the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.ControlWindow.Content.LED
{
    public partial class LEDColorCanvas : UserControl
    {
        /// <summary>
        /// Two-way by default so a picked colour flows back to the bound source without setting
        /// Mode in XAML; the default colour is red.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(
                nameof(SelectedColor),
                typeof(Color),
                typeof(LEDColorCanvas),
                new FrameworkPropertyMetadata(Colors.Red,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedColorChanged));

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        private WriteableBitmap _colorBitmap;
        private readonly ColorHelper _colorHelper = new ColorHelper();

        /// <summary>
        /// The surface has only two axes, so lightness stays fixed at the value where HSL colours
        /// are fully vivid.
        /// </summary>
        private const double FixedLightness = 0.5;

        public LEDColorCanvas()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        #region Lifecycle

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RebuildBitmap();
            UpdateCrosshairFromColor(SelectedColor);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            RebuildBitmap();
            UpdateCrosshairFromColor(SelectedColor);
        }

        /// <summary>
        /// Runs for outside changes and for this control's own mouse picks; in both cases the
        /// crosshair follows the colour.
        /// </summary>
        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (LEDColorCanvas)d;
            if (e.NewValue is Color color)
            {
                control.UpdateCrosshairFromColor(color);
            }
        }

        #endregion

        #region Bitmap rendering

        private void RebuildBitmap()
        {
            // ActualWidth and ActualHeight are 0 before layout, so each is clamped to 1 to keep
            // the bitmap size valid.
            var w = Math.Max(1, (int)ActualWidth);
            var h = Math.Max(1, (int)ActualHeight);

            _colorBitmap = new WriteableBitmap(w, h, 96.0, 96.0, PixelFormats.Pbgra32, null);
            _colorBitmap.Lock();

            unsafe
            {
                int* pBackBuffer = (int*)_colorBitmap.BackBuffer;
                for (int y = 0; y < h; y++)
                {
                    // Row 0 gets saturation 1, and the last row gets 1/h, so zero saturation is
                    // never painted.
                    var saturation = 1.0 - (double)y / h;
                    for (int x = 0; x < w; x++)
                    {
                        // x/w never reaches 1, so hue covers [0, 360) without repeating red at the
                        // right edge.
                        var hue = (double)x / w * 360.0;
                        var c = _colorHelper.HslToColor(hue, saturation, FixedLightness);
                        // Packs ARGB into one int, which in little-endian memory is the B, G, R, A
                        // byte order of Pbgra32. Alpha is 255 from FromRgb, so premultiplication
                        // leaves the channels unchanged.
                        pBackBuffer[x + (y * w)] = (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;
                    }
                }
            }

            // The dirty rectangle is added while still locked so WPF redraws the whole new image
            // after Unlock.
            _colorBitmap.AddDirtyRect(new Int32Rect(0, 0, w, h));
            _colorBitmap.Unlock();

            Img_ColorBrush.Source = _colorBitmap;
        }

        #endregion

        #region Interaction

        private void ColorSurface_MouseAction(object sender, MouseEventArgs e)
        {
            // Ignores input before the first bitmap is built on load.
            if (_colorBitmap == null) return;

            // The same handler serves mouse-move and mouse-down; moves only pick while the left
            // button is held.
            if (e.LeftButton == MouseButtonState.Pressed || e.RoutedEvent == Mouse.MouseDownEvent)
            {
                var pos = e.GetPosition(Img_ColorBrush);

                var imageWidth = Math.Max(1, Img_ColorBrush.ActualWidth);
                var imageHeight = Math.Max(1, Img_ColorBrush.ActualHeight);

                // Keeps the point inside the image, e.g. width 300 and X 350 clamp to 299, giving
                // a hue of about 358.8.
                var clampedX = Math.Max(0, Math.Min(imageWidth - 1, pos.X));
                var clampedY = Math.Max(0, Math.Min(imageHeight - 1, pos.Y));

                var hue = clampedX / imageWidth * 360.0;
                var saturation = 1.0 - (clampedY / imageHeight);

                var selectedColor = _colorHelper.HslToColor(hue, saturation, FixedLightness);
                SelectedColor = selectedColor;

                // Setting SelectedColor already moved the crosshair via the property callback;
                // placing it at the clicked point afterwards keeps it exactly under the pointer.
                UpdateCrosshairFromPoint(new Point(clampedX, clampedY));
            }
        }

        #endregion

        #region Crosshair positioning

        /// <summary>
        /// Offsets by half the crosshair size so its centre, not its top-left corner, sits on the
        /// point.
        /// </summary>
        private void UpdateCrosshairFromPoint(Point pOnImage)
        {
            double left = pOnImage.X - Crosshair.Width / 2;
            double top = pOnImage.Y - Crosshair.Height / 2;
            Canvas.SetLeft(Crosshair, left);
            Canvas.SetTop(Crosshair, top);
        }

        private void UpdateCrosshairFromColor(Color c)
        {
            var width = Img_ColorBrush.ActualWidth;
            var height = Img_ColorBrush.ActualHeight;
            // Before layout the image has no size; OnLoaded and OnSizeChanged call this again once
            // it has one.
            if (width <= 1 || height <= 1) return;

            // Any lightness is ignored here, so a colour not at 0.5 is placed by its hue and
            // saturation alone.
            var point = _colorHelper.RgbToCanvasCoordinates(c.R, c.G, c.B, width, height);
            Canvas.SetLeft(Crosshair, point.X - Crosshair.Width / 2);
            Canvas.SetTop(Crosshair, point.Y - Crosshair.Height / 2);
        }

        #endregion
    }
}
