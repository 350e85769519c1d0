/*
 * Shows a vertical lightness gradient for the current hue and saturation, and lets the user pick a
 * lightness by clicking or dragging on it. SelectedColor binds two-way by default; each change is
 * converted to HSL, and the gradient bitmap is rebuilt only when hue or saturation moved. Mouse
 * input turns the pointer's height into lightness, writes a new SelectedColor, and positions the
 * marker. Size changes rebuild the bitmap at the control's new pixel size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElmeZa.UI.ControlWindow.Content.LED
{
    /// <summary>
    /// Immutable pairing of an integer value with a resource key.
    /// </summary>
    public sealed class LedModeItem
    {
        public int Value { get; }
        public string ResourceKey { get; }

        public LedModeItem(int value, string resourceKey)
        {
            Value = value;
            ResourceKey = resourceKey;
        }
    }

    public partial class LEDValueCanvas : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty =
            DependencyProperty.Register(
                nameof(SelectedColor),
                typeof(Color),
                typeof(LEDValueCanvas),
                new FrameworkPropertyMetadata(
                    Colors.Red,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnSelectedColorChanged));

        public Color SelectedColor
        {
            get => (Color)GetValue(SelectedColorProperty);
            set => SetValue(SelectedColorProperty, value);
        }

        private readonly ColorHelper _colorHelper = new ColorHelper();

        private double _h;
        private double _s;
        /// <summary>
        /// Starts at mid lightness, so the marker sits halfway until a color is synced.
        /// </summary>
        private double _l = 0.5;

        private WriteableBitmap _valueBitmap;

        public LEDValueCanvas()
        {
            InitializeComponent();
            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SyncFromColorAndRedraw(SelectedColor);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The bitmap is sized in whole pixels to the control, and the marker's y scales with
            // height, so both must follow every resize.
            RedrawValueBitmap();
            UpdateCursorFromL();
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var canvas = (LEDValueCanvas)d;
            if (e.NewValue is Color c)
                canvas.SyncFromColorAndRedraw(c);
        }

        /// <summary>
        /// Only hue and saturation shape the gradient, so a lightness-only change just moves the
        /// marker. The 0.0001 tolerance absorbs tiny hue or saturation differences, avoiding a full
        /// redraw. White and black carry no hue or saturation, so those keep their last values.
        /// </summary>
        private void SyncFromColorAndRedraw(Color c)
        {
            _colorHelper.RGBtoHSL(c.R, c.G, c.B, out double h, out double s, out double l);
            if (l <= 0.0 || l >= 1.0) { h = _h; s = _s; }

            bool needRedraw =
                Math.Abs(h - _h) > 0.0001 ||
                Math.Abs(s - _s) > 0.0001;

            _h = h; _s = s; _l = l;

            if (needRedraw)
                RedrawValueBitmap();

            UpdateCursorFromL();
        }

        private unsafe void RedrawValueBitmap()
        {
            // Sizes are truncated and kept at least 1, so a collapsed control still gets a valid
            // bitmap.
            int width = Math.Max(1, (int)ActualWidth);
            int height = Math.Max(1, (int)ActualHeight);

            _valueBitmap = new WriteableBitmap(width, height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
            // The back buffer may be written only between Lock and Unlock; the dirty rect makes
            // WPF refresh the whole image.
            _valueBitmap.Lock();

            int* buf = (int*)_valueBitmap.BackBuffer;

            for (int y = 0; y < height; y++)
            {
                // 上乍下黯：y=0 上緣是最大 L，y=h-1 下緣是最小 L
                double l = 1.0 - (double)y / (height - 1);
                // Every row is a single color. Example: at height 101, row 0 has l 1.0, row 50 has
                // 0.5, and row 100 has 0.0.
                Color col = _colorHelper.HslToColor(_h, _s, l);

                // Packs the color as an ARGB int to match this pixel format's 32-bit layout.
                int argb = (col.A << 24) | (col.R << 16) | (col.G << 8) | col.B;

                for (int x = 0; x < width; x++)
                {
                    buf[x + y * width] = argb;
                }
            }

            _valueBitmap.AddDirtyRect(new Int32Rect(0, 0, width, height));
            _valueBitmap.Unlock();

            Img_ValueBrush.Source = _valueBitmap;
        }

        private void ValueSurface_MouseAction(object sender, MouseEventArgs e)
        {
            // Input is ignored until a gradient has been drawn.
            if (_valueBitmap == null)
                return;

            if (e.LeftButton == MouseButtonState.Pressed || e.RoutedEvent == Mouse.MouseDownEvent)
            {
                Point pos = e.GetPosition(Img_ValueBrush);

                // 注意：因為 XAML 裡也加了 Stretch="Fill"
                // 這裡建議用 Img_ValueBrush 的實際高度當高度
                double height = Math.Max(1.0, Img_ValueBrush.ActualHeight);

                // 上=最大明度，下=最小明度
                double l = 1.0 - (pos.Y / height);
                // Example: at image height 200, a click at y 50 gives l 0.75; clicks above or
                // below the image clamp to 1 or 0.
                _l = Math.Max(0.0, Math.Min(1.0, l));

                Color newColor = _colorHelper.HslToColor(_h, _s, _l);
                // If the color changes, the property callback runs immediately and replaces _l
                // with the lightness recovered from the RGB color, so the marker follows the
                // stored color.
                SelectedColor = newColor;

                UpdateCursorFromL();
            }
        }

        /// <summary>
        /// Example: at height 200 with _l 0.25, y is 150; a 10-pixel-high cursor is then placed at
        /// top 145, so its center sits on y.
        /// </summary>
        private void UpdateCursorFromL()
        {
            double height = Math.Max(1.0, Img_ValueBrush.ActualHeight);

            // ★ l 越大 → y 越小（越靠上）
            double y = (1.0 - _l) * height;

            // 讓游標中心對齊 y
            Canvas.SetTop(ValueCursor, y - (ValueCursor.Height / 2.0));
        }
    }
}
