/*
 * Draws an equalizer response as a smoothed curve over a grid with a logarithmic frequency axis
 * and a linear dB axis, and shows the frequency and gain under the mouse pointer. Band settings
 * arrive through EQDatas. ReadEqCurve turns them into CmEqBandParam values and has CmResoDots
 * compute the curve points. RedrawCurve maps those points to pixels with MapX and MapY and joins
 * them with Catmull-Rom Bezier segments. Range and style properties trigger RedrawAll, which
 * rebuilds GridCanvas and then the curve, while an EQDatas change only redraws CurveCanvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ElmeZa.UI.Helpers;
namespace ElmeZa.UI.EffectControls.Equalizer
{
    /// <summary>
    /// EQCurveControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class EQCurveControl : UserControl
    {
        /// <summary>
        /// The change callback fires only when a different EqBandSettings instance is assigned;
        /// editing SamplingRate or BandParams on the instance already set raises no callback, so
        /// the curve is not redrawn until something else triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty EQDatasProperty =
            DependencyProperty.Register(
            nameof(EQDatas),
            typeof(EqBandSettings),
            typeof(EQCurveControl),
            new PropertyMetadata(null, OnEQDatasChanged)
        );

        public EQCurveControl()
        {
            InitializeComponent();

            // Both a resize and the first load rebuild the grid and the curve, because RedrawAll
            // does nothing before the control is loaded; property values set before loading are
            // drawn from here.
            SizeChanged += (_, __) => RedrawAll();
            Loaded += (_, __) => RedrawAll();

        }

        /// <summary>
        /// EQ 데이터 (EqBandSettings)
        /// </summary>
        public EqBandSettings EQDatas
        {
            get { return (EqBandSettings)GetValue(EQDatasProperty); }
            set { SetValue(EQDatasProperty, value); }
        }

        // EQDatas에 액션 트리거 등록
        private static void OnEQDatasChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            // EQCurveControl 인스턴스 메서드 호출
            ((EQCurveControl)d).RedrawCurve();
        }

        // ----------------- 新增属性 -----------------
        public static readonly DependencyProperty FMinProperty =
            DependencyProperty.Register(nameof(FMin), typeof(double), typeof(EQCurveControl),
                new PropertyMetadata(5.0, OnParamsChanged));
        /// <summary>
        /// Lower end of the frequency axis in Hz; MapX, ScreenToFreq and DrawGrid all take its
        /// Log10.
        /// </summary>
        public double FMin { get { return (double)GetValue(FMinProperty); } set { SetValue(FMinProperty, value); } }

        public static readonly DependencyProperty FMaxProperty =
            DependencyProperty.Register(nameof(FMax), typeof(double), typeof(EQCurveControl),
                new PropertyMetadata(22_050.0, OnParamsChanged));
        /// <summary>
        /// Upper end of the frequency axis; RedrawCurve overwrites it with half of
        /// EQDatas.SamplingRate whenever that rate is positive, so 48000 gives 24000.
        /// </summary>
        public double FMax { get { return (double)GetValue(FMaxProperty); } set { SetValue(FMaxProperty, value); } }

        public static readonly DependencyProperty DbMinProperty =
            DependencyProperty.Register(nameof(DbMin), typeof(double), typeof(EQCurveControl),
                new PropertyMetadata(-15.0, OnParamsChanged));
        /// <summary>
        /// Bottom of the dB axis; MapY and ScreenToDb divide by DbMax - DbMin, and the default ±15
        /// dB puts 0 dB halfway up.
        /// </summary>
        public double DbMin { get { return (double)GetValue(DbMinProperty); } set { SetValue(DbMinProperty, value); } }

        public static readonly DependencyProperty DbMaxProperty =
            DependencyProperty.Register(nameof(DbMax), typeof(double), typeof(EQCurveControl),
                new PropertyMetadata(15.0, OnParamsChanged));
        public double DbMax { get { return (double)GetValue(DbMaxProperty); } set { SetValue(DbMaxProperty, value); } }

        public static readonly DependencyProperty CurveStrokeProperty =
            DependencyProperty.Register(nameof(CurveStroke), typeof(Brush), typeof(EQCurveControl),
                new PropertyMetadata(Brushes.DodgerBlue, OnParamsChanged));
        public Brush CurveStroke { get { return (Brush)GetValue(CurveStrokeProperty); } set { SetValue(CurveStrokeProperty, value); } }

        public static readonly DependencyProperty CurveThicknessProperty =
            DependencyProperty.Register(nameof(CurveThickness), typeof(double), typeof(EQCurveControl),
                new PropertyMetadata(2.0, OnParamsChanged));
        public double CurveThickness { get { return (double)GetValue(CurveThicknessProperty); } set { SetValue(CurveThicknessProperty, value); } }

        public static readonly DependencyProperty ShowGridProperty =
            DependencyProperty.Register(nameof(ShowGrid), typeof(bool), typeof(EQCurveControl),
                new PropertyMetadata(true, OnParamsChanged));
        public bool ShowGrid { get { return (bool)GetValue(ShowGridProperty); } set { SetValue(ShowGridProperty, value); } }

        public static readonly DependencyProperty GridStrokeProperty =
            DependencyProperty.Register(nameof(GridStroke), typeof(Brush), typeof(EQCurveControl),
                new PropertyMetadata(new SolidColorBrush(Color.FromArgb(60, 255, 255, 255)), OnParamsChanged));
        /// <summary>
        /// The default grid brush is white with alpha 60 of 255, so the lines appear as a faint
        /// overlay.
        /// </summary>
        public Brush GridStroke { get { return (Brush)GetValue(GridStrokeProperty); } set { SetValue(GridStrokeProperty, value); } }

        public static readonly DependencyProperty GridThicknessProperty =
            DependencyProperty.Register(nameof(GridThickness), typeof(double), typeof(EQCurveControl),
                new PropertyMetadata(1.0, OnParamsChanged));
        public double GridThickness { get { return (double)GetValue(GridThicknessProperty); } set { SetValue(GridThicknessProperty, value); } }

        // ----------------- 属性变化时重新绘制 -----------------
        private static void OnParamsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((EQCurveControl)d).RedrawAll();
        }
        //-------------------------------------------------------------------------------------------

        // ----------------- 绘制逻辑 -----------------
        private void RedrawAll()
        {
            // This check and the size check below skip drawing before layout, when ActualWidth and
            // ActualHeight cannot yet be used for mapping.
            if (!IsLoaded)
            {
                return;
            }

            double w = ActualWidth;
            double h = ActualHeight;

            if (w <= 2 || h <= 2)
            {
                return;
            }

            // Grid lines and labels are rebuilt from scratch each time, so nothing stale survives
            // a resize or a range change.
            GridCanvas.Children.Clear();

            if (ShowGrid)
            {
                DrawGrid(w, h);
            }

            // The curve is redrawn after the grid so that both use the same size and axis range.
            RedrawCurve();
        }


        // Redraw Curve
        private void RedrawCurve()
        {
            if (!IsLoaded) { return; }

            double rectWidth = ActualWidth;
            double rectHeight = ActualHeight;

            if(rectWidth <= 2 || rectHeight <= 2)
            {
                return;
            }

            // Set Max Frequency
            if ( EQDatas != null && EQDatas.SamplingRate > 0)
            {
                double nyquist = EQDatas.SamplingRate/2.0;

                if ( !nyquist.Equals(FMax) )
                {
                    // Setting FMax fires OnParamsChanged, which runs RedrawAll and therefore this
                    // method again with the new axis. That second pass finds nyquist equal to FMax
                    // and draws, so returning here avoids drawing once against the old range.
                    FMax = nyquist;

                    return;
                }
            }

            // Clear Curve
            this.CurveCanvas.Children.Clear();

            // ReadEqCurve returns null when there are no bands or the band count is wrong, and the
            // check below then leaves the canvas empty.
            EqCurve eqCurve = ReadEqCurve();

            if (eqCurve == null || eqCurve.DataPoints == null || eqCurve.DataPoints.Count < 2)
            {
                return;
            }

            List<EqCurve.EqData> points = eqCurve.DataPoints;

            // When every computed point is (0 Hz, 0 dB), a flat 0 dB line from FMin to FMax is
            // drawn instead.
            if (points.All((p)=>p.Frequency == 0.0f && p.Decibel == 0.0f) )
            {
                points = new List<EqCurve.EqData>
                {
                     new EqCurve.EqData { Frequency = (float)FMin, Decibel = 0f }, // First
                     new EqCurve.EqData { Frequency = (float)FMax, Decibel = 0f }  // Last
                };
            }

            // Each point becomes a pixel position, with frequency on X (log scale) and gain on Y
            // (top is DbMax).
            var ptsScreen = new PointCollection(points.Select(p => new Point(MapX(p.Frequency, rectWidth), MapY(p.Decibel, rectHeight))));

            // With tension 1.0 the control points are the plain Catmull-Rom ones, each a sixth of
            // the neighbour-to-neighbour vector.
            var geo = BuildSmoothGeometry(ptsScreen, 1.0);

            var path = new Path
            {
                Data = geo,
                Stroke = CurveStroke,
                StrokeThickness = CurveThickness,
                SnapsToDevicePixels = true
            };
            CurveCanvas.Children.Add(path);
        }

        // 绘制网格 + 刻度文字（横纵一起）
        private void DrawGrid(double w, double h)
        {
            // --- 横线：固定 ±12dB、0dB 标注 ---
            for (double val = Math.Ceiling(DbMin / 12.0) * 12.0; val <= DbMax + 0.01; val += 12.0)
            {
                // Rows fall on multiples of 12 dB inside the range. With DbMin -15 and DbMax 15
                // the loop starts at Ceiling(-1.25)*12 = -12 and draws -12, 0 and 12. The +0.01
                // lets a DbMax that is itself a multiple of 12 still be drawn despite rounding.
                double y = MapY(val, h);
                // The 0 dB row is drawn 1.4 times thicker so it stands out as the reference line.
                bool zero = Math.Abs(val) < 0.0001;

                var hLine = new Line
                {
                    X1 = 0,
                    X2 = w,
                    Y1 = y,
                    Y2 = y,
                    Stroke = GridStroke,
                    StrokeThickness = zero ? GridThickness * 1.4 : GridThickness
                };
                GridCanvas.Children.Add(hLine);

                var txt = new Label
                {
                    Content = val.ToString("0"),
                    FontSize = 10,
                    Style = (Style)this.TryFindResource("Label_Main_Style"),
                };
                // dB labels sit just to the right of the plot's right edge, raised 10 px so the
                // text lines up with its row.
                Canvas.SetLeft(txt, w); 
                Canvas.SetTop(txt, y - 10);
                GridCanvas.Children.Add(txt);
            }

            // --- 竖线：对数刻度 1-2-5 ×10^n ---
            double logMin = Math.Log10(FMin);
            double logMax = Math.Log10(FMax);
            // The decades cover the whole axis. With FMin 5 and FMax 22050, Log10 gives about 0.70
            // and 4.34, so decades 0 through 5 are walked and the range check below drops 1–4 Hz
            // and anything above 22050.
            int decadeMin = (int)Math.Floor(logMin);
            int decadeMax = (int)Math.Ceiling(logMax);

            for (int decade = decadeMin; decade <= decadeMax; decade++)
            {
                double baseFreq = Math.Pow(10.0, decade);

                // 1-9 倍频程内插槽
                for (int step = 1; step <= 9; step++)
                {
                    double freq = step * baseFreq;
                    // Candidates outside the axis are skipped; for example 30000 is skipped when
                    // FMax is 22050.
                    if (freq < FMin || freq > FMax)
                    {
                        continue;
                    }

                    double x = MapX(freq, w);

                    // Multiples 1, 2 and 5 of each decade are full-width lines with labels; the
                    // others are drawn at 0.7 thickness without text.
                    bool isMajor = step == 1 || step == 2 || step == 5;
                    var vLine = new Line
                    {
                        X1 = x,
                        X2 = x,
                        Y1 = 0,
                        Y2 = h,
                        Stroke = GridStroke,
                        StrokeThickness = isMajor ? GridThickness : GridThickness * 0.7
                    };
                    GridCanvas.Children.Add(vLine);

                    // 只标注 1-2-5 的频率，避免拥挤
                    if (isMajor)
                    {
                        var txt = new Label
                        {
                            Content = FormatFreqLabel(freq),
                            FontSize = 10,
                            Style = (Style)this.TryFindResource("Label_Main_Style"),
                        };
                        // Frequency labels sit below the bottom edge, shifted 10 px left to sit
                        // roughly centred under their line.
                        Canvas.SetLeft(txt, x - 10);
                        Canvas.SetTop(txt, h);
                        GridCanvas.Children.Add(txt);
                    }
                }
            }

            // 最上方横线
            var topLine = new Line { X1 = 0, X2 = w, Y1 = 0, Y2 = 0, Stroke = GridStroke, StrokeThickness = GridThickness };
            // This line and the next three draw the plot frame, so the border shows even where no
            // grid line falls on an edge.
            GridCanvas.Children.Add(topLine);

            // 最下方横线
            var btmLine = new Line { X1 = 0, X2 = w, Y1 = h, Y2 = h, Stroke = GridStroke, StrokeThickness = GridThickness };
            GridCanvas.Children.Add(btmLine);

            // 最左侧竖线
            var leftLine = new Line { X1 = 0, X2 = 0, Y1 = 0, Y2 = h, Stroke = GridStroke, StrokeThickness = GridThickness };
            GridCanvas.Children.Add(leftLine);

            // 최오른쪽 세로줄
            var rightLine = new Line { X1 = w, X2 = w, Y1 = 0, Y2 = h, Stroke = GridStroke, StrokeThickness = GridThickness };
            GridCanvas.Children.Add(rightLine);
        }

        // 频率格式化：1k、20、100 等
        private static string FormatFreqLabel(double freq)
        {
            // 1000 and above are shown in thousands with at most one decimal, so 2000 gives "2K"
            // and 1500 gives "1.5K"; smaller values give whole numbers such as "500".
            if (freq >= 1000)
            {
                return string.Format("{0:0.#}K", freq / 1000);
            }

            return string.Format("{0:0}", freq);
        }

        private EqCurve ReadEqCurve()
        {
            // The result is null when there is nothing to draw or the band count does not match
            // CmEqBandParamLength.
            EqBandSettings bandSettings = this.EQDatas;

            if( bandSettings == null || bandSettings.BandParams == null  || bandSettings.BandParams.Count == 0)
            {
                return null;
            }

            // Convert EqBandSetting To CmEqBandParam []
            Zalrerel.CmResoDots.CmEqBandParam[] eqBandParams = bandSettings.ToCmEqBandParams();

            // Check Eq Band Parame Count 
            if( eqBandParams.Length != Zalrerel.CmResoDots.CmEqBandParamLength )
            {
                // A wrong band count is logged and yields no curve, rather than being passed into
                // the calculation.
                LogHelper.Error("Invalid EQ Data");

                return null;
            }

            // Create Cm Eq Curve (500 DataPoints)
            var eqCurves = new Zalrerel.CmResoDots.CmEqCurve[Zalrerel.CmResoDots.CmEqCurveLength];

            // Calcuate Eq Curve
            Zalrerel.CmResoDots.CalculateEQCurve(bandSettings.SamplingRate, eqBandParams, ref eqCurves);

            // Curve points are copied in array order into EqData values, one per element.
            return EqCurve.FromCmEqCurve(eqCurves);
        }

        private double MapX(double freq, double width)
        {
            // Non-positive frequencies, such as the all-zero placeholder points, are pinned to the
            // left edge instead of taking Log10 of zero or a negative number.
            if (freq <= 0) { freq = FMin; }   // ← 不再用 20Hz

            double logMin = Math.Log10(FMin);
            double logMax = Math.Log10(FMax);
            // With FMin 5 and FMax 22050, 1000 Hz gives t = (3 - 0.699) / (4.343 - 0.699) ≈ 0.63
            // of the width; clamping keeps points outside the range on the edges.
            double t = (Math.Log10(freq) - logMin) / (logMax - logMin);
            t = Math.Max(0, Math.Min(1, t));
            return t * width;
        }

        private double MapY(double db, double height)
        {
            // With the default ±15 dB, 0 dB gives t = 0.5 and y = h/2, while +15 dB gives t = 1
            // and y = 0 at the top.
            double t = (db - DbMin) / (DbMax - DbMin);         // 0..1（DbMin底端）
            t = Math.Max(0, Math.Min(1, t));
            return height * (1 - t);                           // 反向
        }

        private double ScreenToFreq(double x, double width)
        {
            // A zero-size canvas yields NaN, which the mouse handler shows as dashes.
            if (width <= 0) return double.NaN;

            double t = x / width; // 0..1（左->右）
            t = Math.Max(0.0, Math.Min(1.0, t));

            double logMin = Math.Log10(FMin);
            double logMax = Math.Log10(FMax);

            // 反对数映射：f = 10^(logMin + t*(logMax-logMin))
            double logF = logMin + t * (logMax - logMin);
            // This inverts MapX: x at half the width with FMin 5 and FMax 22050 gives 10^2.52 ≈
            // 332 Hz.
            return Math.Pow(10.0, logF);
        }

        private double ScreenToDb(double y, double height)
        {
            if (height <= 0) return double.NaN;

            // MapY 的反运算：
            // y = height * (1 - t), where t = (db - DbMin)/(DbMax - DbMin)
            // t = (y/height)
            // db = DbMin + t*(DbMax - DbMin)
            double t = y / height; // 0..1（上->下）
            t = Math.Max(0.0, Math.Min(1.0, t));

            // 注意：MapY 里用了 (1 - t) 做“上下翻转”，所以反运算要翻回来
            t = 1.0 - t;

            // y = 0 gives t = 1 and so DbMax; y = height gives DbMin.
            return DbMin + t * (DbMax - DbMin);
        }

        //  ---------------------------------------------------------------------------------
        // 수학 곡선 (Catmull-Rom → Bezier)

        // 辅助：把折线拟合成 Cubic Bezier 的 StreamGeometry
        private Geometry BuildSmoothGeometry(PointCollection pts, double tension = 0.5)
        {
            if (pts == null || pts.Count == 0)
            {
                return Geometry.Empty;
            }

            // RedrawCurve always passes at least two points, so only other callers reach this
            // branch.
            if (pts.Count == 1)
            {
                // 理论上不会走到这里，兜底
                var g1 = new StreamGeometry();
                using (var ctx = g1.Open())
                {
                    var p0 = pts[0];
                    ctx.BeginFigure(p0, false, false);
                    // 极短一段，避免真的只有一个坐标时崩掉
                    ctx.LineTo(new Point(p0.X + 0.1, p0.Y), true, false);
                }
                // Freezing makes the geometry read-only, which is what WPF allows for Path.Data
                // built this way.
                g1.Freeze();
                return g1;
            }

            // Two points, such as the flat placeholder line, become a single straight segment.
            if (pts.Count == 2)
            {
                var g2 = new StreamGeometry();
                using (var ctx = g2.Open())
                {
                    ctx.BeginFigure(pts[0], false, false);
                    ctx.LineTo(pts[1], true, false);
                }
                g2.Freeze();
                return g2;
            }

            var geo = new StreamGeometry();
            using (var ctx = geo.Open())
            {
                ctx.BeginFigure(pts[0], false, false);

                // Each segment runs from pts[i] to pts[i+1]. At the first segment p0 repeats p1,
                // and at the last segment p3 repeats p2, so the end tangents use only the points
                // that exist.
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    // 取 p0..p3，i=0 / i 太大时给一个简单的边界处理
                    var p0 = (i == 0) ? pts[0] : pts[i - 1];
                    var p1 = pts[i];
                    var p2 = pts[i + 1];
                    var p3 = (i + 2 < pts.Count) ? pts[i + 2] : pts[i + 1];

                    var t1 = p2 - p0;   // 向量: 来自前一个 -> 下一个
                    var t2 = p3 - p1;

                    // 标准 Catmull-Rom→Bezier: c1 = p1 + t1/6*tension; c2 = p2 - t2/6*tension
                    var c1 = p1 + t1 * (tension / 6.0);
                    var c2 = p2 - t2 * (tension / 6.0);

                    // The segment ends exactly on p2, so the curve passes through every mapped
                    // point.
                    ctx.BezierTo(c1, c2, p2, true, false);
                }
            }
            geo.Freeze();
            return geo;
        }

        // ----------------- 鼠标 -----------------
        private void MouseHitArea_MouseMove(object sender, MouseEventArgs e)
        {
            // Position is taken relative to GridCanvas, so the readout uses the same width and
            // height as the grid mapping.
            var pos = e.GetPosition(GridCanvas);
            double freq = ScreenToFreq(pos.X, GridCanvas.ActualWidth);
            double db = ScreenToDb(pos.Y, GridCanvas.ActualHeight);

            if (double.IsNaN(freq) || double.IsNaN(db))
            { 
                Label_MouseInfo.Content = "Freq: -- Hz   dB: --";
                return;
            }

            // For example x at half the width over 5–22050 Hz and the vertical middle over ±15 dB
            // shows "Freq: 332.0 Hz   dB: 0.00".
            Label_MouseInfo.Content = string.Format("Freq: {0:0.0} Hz   dB: {1:0.00}", freq, db);
        }

        private void MouseHitArea_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the hit area resets the readout to the same placeholder text used for NaN.
            Label_MouseInfo.Content = "Freq: -- Hz   dB: --";
        }

        // ---------------------------------------------------------------------------------
        private class EqCurve
        {
            /// <summary>
            /// Holds the computed curve points in the order returned by FromCmEqCurve.
            /// </summary>
            public List<EqData> DataPoints { get; set; }

            /// <summary>
            /// Writes one indented line per point with six decimals.
            /// </summary>
            public override string ToString()
            {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine("  Data Points:");
                foreach (var data in DataPoints)
                {
                    sb.AppendLine(string.Format("    Frequency: {0,12:F6}    dB: {1,9:F6},", data.Frequency, data.Decibel));
                }
                return sb.ToString();
            }
            public static EqCurve FromCmEqCurve(Zalrerel.CmResoDots.CmEqCurve[] cmEqCurves)
            {
                var eqCurve = new EqCurve
                {
                    DataPoints = new List<EqData>()
                };

                foreach (var curve in cmEqCurves)
                {
                    eqCurve.DataPoints.Add(new EqData
                    {
                        Frequency = curve.Frequency,
                        Decibel = curve.Decibel
                    });
                }

                return eqCurve;
            }

            public struct EqData
            {
                public float Frequency { get; set; }
                public float Decibel { get; set; }
            }
        }
    }
}
