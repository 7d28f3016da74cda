using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Velvelio.Windows.Converters;

/// <summary>
/// Gives a decimal the brush of its sign, as DecimalSign does: zero and above take the positive
/// brush. Anything that is not a number (such as null) leaves the default foreground.
/// </summary>
public class DecimalToForegroundColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is not decimal number)
            return DependencyProperty.UnsetValue;

        string resourceKey = number >= 0 ? "VelvelioDecimalNumberPositiveBrush" : "VelvelioDecimalNumberNegativeBrush";
        return Application.Current.FindResource(resourceKey);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
