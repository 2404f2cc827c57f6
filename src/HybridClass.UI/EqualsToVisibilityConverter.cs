using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace HybridClass.UI;

/// <summary>Visible when the value's text equals ConverterParameter (an enum member, True/False, a number), else Collapsed.</summary>
public class EqualsToVisibilityConverter : IValueConverter
{
    public static EqualsToVisibilityConverter Instance { get; } = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Collapsed;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
