/*
 * An ICommand that runs an optional action; with no CanExecuteFunc it is always executable, and
 * its CanExecuteChanged is tied to WPF's CommandManager re-query.
 */
namespace Lordatec.CloudDrive.Agent.Tray;

using System;
using System.Windows.Input;

public sealed class DelegateCommand : ICommand
{

    public Action? CommandAction { get; set; }
    public Func<bool>? CanExecuteFunc { get; set; }

    public void Execute(object? parameter)
    {
        CommandAction?.Invoke();
    }

    public bool CanExecute(object? parameter)
    {
        return CanExecuteFunc == null || CanExecuteFunc.Invoke();
    }

    public event EventHandler? CanExecuteChanged
    {
        // Handlers are raised when CommandManager.InvalidateRequerySuggested is called, as the
        // view model's State setter does.
        add { CommandManager.RequerySuggested += value; }
        remove { CommandManager.RequerySuggested -= value; }
    }

}
