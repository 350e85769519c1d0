/*
 * Gives horizontal and vertical ScrollViewer subclasses smooth, eased mouse-wheel scrolling. Each
 * wheel notch computes a target offset from the previous step's target, clamps it to the
 * scrollable range, and animates an attached double property from the current offset to that
 * target. That property's change callback forwards each animated value to ScrollToHorizontalOffset
 * or ScrollToVerticalOffset, which moves the content. A 100 ms DispatcherTimer waits for the
 * template's scrollbar part, then hooks its MouseMove so that scrollbar dragging resyncs the
 * stored target.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ElmeZa.UI.ControlGraphicEffect
{
    /// <summary>
    /// Scrolls horizontally in response to the mouse wheel, so a vertical wheel gesture moves the
    /// content sideways.
    /// </summary>
    public class HScrollViewerAnimation : ScrollViewer
    {
        /// <summary>
        /// Wheel steps start from this value rather than from the live offset. This lets quick
        /// notches add up even while an animation is still running.
        /// </summary>
        double lastLocation;

        public HScrollViewerAnimation()
        {
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Visible;
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;

            //listener on template loaded
            this._scrollTemplateTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            this._scrollTemplateTimer.Tick += OnScrollTemplateLoaded;
            // The scrollbar template part may not exist yet at construction, so the timer polls
            // every 100 ms until FindName can return it.
            this._scrollTemplateTimer.Start();
        }

        private System.Windows.Threading.DispatcherTimer _scrollTemplateTimer;

        private void OnScrollTemplateLoaded(object sender, EventArgs e)
        {
            // FindName yields null until the template has been applied, so the timer keeps ticking
            // until then.
            System.Windows.Controls.Primitives.ScrollBar scrollBar = (System.Windows.Controls.Primitives.ScrollBar)this.Template.FindName("PART_HorizontalScrollBar", this);
            if (scrollBar != null)
            {
                // Dragging the scrollbar moves the offset outside the wheel logic; resyncing here
                // keeps the next wheel step from jumping back to a stale target.
                scrollBar.MouseMove += horiScrollBarMouseMove;

                // Stopping the timer once the scrollbar is found means the handler is attached
                // only once.
                this._scrollTemplateTimer.Stop();
                this._scrollTemplateTimer = null;
            }
        }

        void horiScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            lastLocation = this.HorizontalOffset;

        }

        /// <summary>
        /// Hides the base ScrollToHome; it also resets the wheel target so the next notch starts
        /// from the left edge.
        /// </summary>
        public void ScrollToHome()
        {
            // Passing null removes any running offset animation, so it cannot keep driving the
            // offset after the jump.
            this.BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, null);

            lastLocation = 0;
            base.ScrollToHome();
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Example: with lastLocation 240 and Delta 120 (wheel up), the target is 120; with
            // Delta -120 it is 360, which becomes 300 if ScrollableWidth is 300.
            double to = lastLocation - e.Delta;

            // Asks the viewer to jump to the previous target, so an unfinished animation does not
            // leave the content short of where the last notch was meant to land.
            ScrollToHorizontalOffset(lastLocation);

            if (to < 0)
            {
                to = 0;
            }
            if (to > this.ScrollableWidth)
            {
                to = this.ScrollableWidth;
            }

            //Animate the scroll
            AnimateScroll(to);

            lastLocation = to;

            // Marking the event handled stops the base ScrollViewer from also scrolling
            // vertically.
            e.Handled = true;
        }

        void AnimateScroll(double toValue)
        {
            // Clears the previous animation before reading HorizontalOffset, so the new animation
            // takes over instead of competing with the old one.
            this.BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, null);


            DoubleAnimation animation = new DoubleAnimation();

            animation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            animation.From = this.HorizontalOffset;
            animation.To = toValue;
            // Each step eases out over 400 ms; the change callback applies every intermediate
            // value.
            animation.Duration = TimeSpan.FromMilliseconds(400);

            this.BeginAnimation(HScrollViewerBehavior.HorizontalOffsetProperty, animation);
        }
    }

    /// <summary>
    /// The vertical twin of HScrollViewerAnimation: wheel steps animate the vertical offset and
    /// build on the target of the previous step.
    /// </summary>
    public class ScrollViewerAnimation : ScrollViewer
    {
        double lastLocation;

        public ScrollViewerAnimation()
        {
            // Unlike the horizontal variant, horizontal scrolling is disabled and the vertical bar
            // appears only when needed.
            this.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            this.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;

            this._scrollTemplateTimer = new System.Windows.Threading.DispatcherTimer()
            {
                Interval = TimeSpan.FromMilliseconds(100)
            };
            this._scrollTemplateTimer.Tick += OnScrollTemplateLoaded;
            this._scrollTemplateTimer.Start();
        }

        private System.Windows.Threading.DispatcherTimer _scrollTemplateTimer;

        private void OnScrollTemplateLoaded(object sender, EventArgs e)
        {
            System.Windows.Controls.Primitives.ScrollBar scrollBar = (System.Windows.Controls.Primitives.ScrollBar)this.Template.FindName("PART_VerticalScrollBar", this);
            if (scrollBar != null)
            {
                scrollBar.MouseMove += vertScrollBarMouseMove;

                this._scrollTemplateTimer.Stop();
                this._scrollTemplateTimer = null;
            }
        }

        void vertScrollBarMouseMove(object sender, MouseEventArgs e)
        {
            lastLocation = this.VerticalOffset;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Clamps to [0, ScrollableHeight]. Example: lastLocation 50 with Delta 120 gives -70,
            // which is clamped to 0.
            double to = Math.Max(0, Math.Min(lastLocation - e.Delta, this.ScrollableHeight));

            ScrollToVerticalOffset(lastLocation);

            this.BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, null);
            DoubleAnimation animation = new DoubleAnimation
            {
                EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut },
                From = this.VerticalOffset,
                To = to,
                Duration = TimeSpan.FromMilliseconds(400)
            };
            this.BeginAnimation(ScrollViewerBehavior.VerticalOffsetProperty, animation);

            lastLocation = to;

            e.Handled = true;
        }
    }

    public static class HScrollViewerBehavior
    {
        /// <summary>
        /// ScrollViewer's offsets are read-only and cannot be animated, so this animatable attached
        /// double stands in for them and its callback performs the actual scroll.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.RegisterAttached(
            "HorizontalOffset",
            typeof(double),
            typeof(HScrollViewerBehavior),
            new UIPropertyMetadata(0.0, OnHorizontalOffsetChanged));

        public static void SetHorizontalOffset(FrameworkElement target, double value)
        {
            target.SetValue(HorizontalOffsetProperty, value);
        }

        public static double GetHorizontalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(HorizontalOffsetProperty);
        }

        /// <summary>
        /// Only ScrollViewer targets scroll; other elements just store the value. The callback runs
        /// only when the value actually changes.
        /// </summary>
        private static void OnHorizontalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = target as ScrollViewer;
            if (scrollViewer != null)
                scrollViewer.ScrollToHorizontalOffset((double)e.NewValue);
        }
    }


    public static class ScrollViewerBehavior
    {
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.RegisterAttached(
            "VerticalOffset",
            typeof(double),
            typeof(ScrollViewerBehavior),
            new UIPropertyMetadata(0.0, OnVerticalOffsetChanged));

        public static void SetVerticalOffset(FrameworkElement target, double value)
        {
            target.SetValue(VerticalOffsetProperty, value);
        }

        public static double GetVerticalOffset(FrameworkElement target)
        {
            return (double)target.GetValue(VerticalOffsetProperty);
        }

        private static void OnVerticalOffsetChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            var scrollViewer = target as ScrollViewer;
            if (scrollViewer != null)
                scrollViewer.ScrollToVerticalOffset((double)e.NewValue);
        }
    }
}
