// Stand-in for Behavior<T> of the package Microsoft.Xaml.Behaviors.Wpf, which is not served here.
// Only what ProgressBarAnimationBehavior uses: AssociatedObject, OnAttached, OnDetaching, and Attach/Detach to hook it to its element.
using System.Windows;

namespace Microsoft.Xaml.Behaviors
{
  public abstract class Behavior<T> where T : DependencyObject
  {
    protected T AssociatedObject { get; private set; }

    public void Attach(T associatedObject)
    {
      AssociatedObject = associatedObject;
      OnAttached();
    }

    public void Detach()
    {
      OnDetaching();
      AssociatedObject = null;
    }

    protected virtual void OnAttached()
    {
    }

    protected virtual void OnDetaching()
    {
    }
  }
}
