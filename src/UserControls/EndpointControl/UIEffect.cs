using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ElmeZa.UI.Helpers;

namespace ElmeZa.UI.UserControls.EndpointControl;

/// <summary>
/// Some UI effect.
/// </summary>
public static class UIEffect
{
    /// <summary>
    /// Holds the running marquee per label so the next call can stop it before starting another.
    /// </summary>
    private static readonly DependencyProperty MarqueeStoryboardProperty =
        DependencyProperty.RegisterAttached(
            "MarqueeStoryboard",
            typeof(Storyboard),
            typeof(UIEffect),
            new PropertyMetadata(null));

    private static Storyboard? GetMarqueeStoryboard(DependencyObject obj)
        => (Storyboard?)obj.GetValue(MarqueeStoryboardProperty);

    private static void SetMarqueeStoryboard(DependencyObject obj, Storyboard? value)
        => obj.SetValue(MarqueeStoryboardProperty, value);

    /// <summary>
    /// Marquee animation
    /// </summary>
    /// <param name="isEnable"></param>
    /// <param name="label"></param>
    public static void MarqueeAnimation(bool isEnable, Label label)
    {
        if (label == null) {
            return;
        }

        // Get the last Storyboard. If none, set to null.
        var lastSb = GetMarqueeStoryboard(label);

        // Any previous marquee is removed first so two storyboards never drive Canvas.Left on the
        // same label.
        if (lastSb != null) {
            try {
                lastSb.Remove(label);
            } catch {
                // I don't know why it will throw Exception.
            }
            SetMarqueeStoryboard(label, null);
        }

        if (!isEnable) {
            // Clearing the animation restores the label's local Canvas.Left value.
            label.BeginAnimation(Canvas.LeftProperty, null);
            return;
        }

        // The marquee moves Canvas.Left, which only has effect when the label sits directly in a
        // Canvas.
        if (!(label.Parent is Canvas canvas)) {
            return;
        }

        // Ensure it has a definite width, if not, remeasure it.
        if (double.IsNaN(label.ActualWidth) || label.ActualWidth <= 0) {
            label.UpdateLayout();
        }

        double labelWidth = Math.Max(1.0, label.ActualWidth);

        // Ensure the Canvas also has a definite width, if not, remeasure it.
        double canvasWidth = (double.IsNaN(canvas.Width) || canvas.Width <= 0) ? canvas.ActualWidth : canvas.Width;
        if (canvasWidth <= 0) {
            canvas.UpdateLayout();
            canvasWidth = Math.Max(1.0, canvas.ActualWidth);
        }

        // For a label wider than its canvas this is negative, e.g. canvas 200 and label 450 give
        // -250, scrolling the label left by the hidden part.
        double distance = Math.Min(0, canvasWidth - labelWidth); // Scroll and hide the remaining text; if the text is shorter, distance = 0.

        var animation = new DoubleAnimationUsingKeyFrames
        {
            RepeatBehavior = RepeatBehavior.Forever,
            FillBehavior = FillBehavior.Stop
        };
        // 1) Remain at the initial position for a period.
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(
            0,
            KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1))));

        // 2) Scroll from the initial position to the leftmost position.
        double scrollSeconds = Math.Max(1.0, Math.Abs(distance) / 100.0);
        animation.KeyFrames.Add(new LinearDoubleKeyFrame(
            distance,
            KeyTime.FromTimeSpan(TimeSpan.FromSeconds(1 + scrollSeconds))));

        // 3) Remain at the leftmost position for a period.
        animation.KeyFrames.Add(new DiscreteDoubleKeyFrame(
            distance,
            KeyTime.FromTimeSpan(TimeSpan.FromSeconds(2 + scrollSeconds))));

        Storyboard.SetTarget(animation, label);
        Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));

        var sb = new Storyboard
        {
            FillBehavior = FillBehavior.Stop
        };
        sb.Children.Add(animation);

        label.BeginAnimation(Canvas.LeftProperty, null);
        // Begun as controllable so Remove on the next call can stop it.
        sb.Begin(label, true);
        SetMarqueeStoryboard(label, sb);
    }
}
