/*
 * Base for commands that can always execute unless CanExecute is overridden; subclasses call
 * OnCanExecuteChanged to raise CanExecuteChanged with the command as sender.
 */
using System.Windows.Input;

namespace ObtaTro.Commands
{
  public abstract class CommandBase : ICommand
  {
    public event EventHandler? CanExecuteChanged;

    public virtual bool CanExecute(object? parameter)
    {
      return true;
    }

    public abstract void Execute(object? parameter);

    protected void OnCanExecuteChanged()
    {
      CanExecuteChanged?.Invoke(this, new EventArgs());
    }
  }
}
