// Stands in for the company's shared WPF library: commands that run a delegate.
using System.Windows.Input;

namespace Cvte.Windows.Input;

public class DelegateCommand(Action execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    public void Execute(object? parameter) => execute();
}

public class DelegateCommand<T>(Action<T> execute) : ICommand
{
    public event EventHandler? CanExecuteChanged { add { } remove { } }

    public bool CanExecute(object? parameter) => true;

    /// <summary>Hands on the parameter as T: null as default, an enum member's name (as XAML gives it) parsed.</summary>
    public void Execute(object? parameter)
    {
        var enumType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        execute(parameter switch
        {
            null => default!,
            string name when enumType.IsEnum => (T)Enum.Parse(enumType, name),
            _ => (T)parameter,
        });
    }
}
