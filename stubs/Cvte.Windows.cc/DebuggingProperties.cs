// Stands in for the company's shared WPF library: whether the program runs under a debugger.
using System.Diagnostics;

namespace Cvte.ComponentModel;

public static class DebuggingProperties
{
    public static bool IsDebug => Debugger.IsAttached;
}
