// Stands in for the company's shared WPF library: an application that runs once per name.
using System.Windows;

namespace Cvte.Windows;

public class SingleInstanceApp : Application
{
    private readonly Mutex _mutex;

    public SingleInstanceApp(string name)
    {
        _mutex = new Mutex(true, name, out var createdNew);
        if (!createdNew) Environment.Exit(0);
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _mutex.ReleaseMutex();
        base.OnExit(e);
    }
}
