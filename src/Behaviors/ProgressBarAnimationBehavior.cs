/*
 * Animates a progress bar's value changes. Each change starts a two-second DoubleAnimation from
 * the old value to the new one. While that animation runs, a flag makes the handler ignore further
 * changes. Attaching the behavior adds the ValueChanged handler and detaching removes it.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace ObtaTro.Behaviors
{
  public sealed class ProgressBarAnimationBehavior : Behavior<ProgressBar>
  {
    readonly TimeSpan _duration = TimeSpan.FromSeconds(2);
    bool _isAnimating;

    protected override void OnAttached()
    {
      base.OnAttached();
      var progressBar = AssociatedObject;
      progressBar.ValueChanged += OnValueChange;
    }

    protected override void OnDetaching()
    {
      base.OnDetaching();
      var progressBar = AssociatedObject;
      progressBar.ValueChanged -= OnValueChange;
    }

    void OnValueChange(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // The animation updates Value on every frame, which raises ValueChanged again; returning
      // here stops those updates from starting new animations.
      if (_isAnimating)
      {
        return;
      }

      _isAnimating = true;

      // FillBehavior.Stop releases Value when the animation ends, so the property falls back to
      // the value that was set, which is the new one.
      var animation = new DoubleAnimation(e.OldValue, e.NewValue, new Duration(_duration), FillBehavior.Stop);
      animation.Completed += OnAnimationCompleted;

      ((ProgressBar)sender).BeginAnimation(RangeBase.ValueProperty, animation);

      e.Handled = true;
    }

    void OnAnimationCompleted(object sender, EventArgs e)
    {
      // Completion reopens the handler for the next value change.
      _isAnimating = false;
    }
  }
}
