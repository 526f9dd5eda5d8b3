/*
 * Animates a row height between From and To, always producing a pixel GridLength. WPF asks
 * GetCurrentValue for a value on each tick, passing the clock's progress, and the value is
 * interpolated linearly.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Mibelix.Banco.DockControls
{
    /// <summary>Animiert eine GridLength (Höhe einer RowDefinition) von From nach To.</summary>
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty = DependencyProperty.Register("From", typeof(GridLength), typeof(GridLengthAnimation));
        public static readonly DependencyProperty ToProperty = DependencyProperty.Register("To", typeof(GridLength), typeof(GridLengthAnimation));

        public GridLength From { get { return (GridLength)GetValue(FromProperty); } set { SetValue(FromProperty, value); } }
        public GridLength To { get { return (GridLength)GetValue(ToProperty); } set { SetValue(ToProperty, value); } }

        public override Type TargetPropertyType { get { return typeof(GridLength); } }

        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            // Before the clock reports any progress, p is 0 and the result is From. For example,
            // From 100, To 300 and progress 0.25 give 100 + 200 · 0.25 = 150 pixels. Only Value is
            // used, so star or auto units on From or To are treated as pixels.
            double p = animationClock.CurrentProgress ?? 0;
            return new GridLength(From.Value + (To.Value - From.Value) * p, GridUnitType.Pixel);
        }
    }
}
