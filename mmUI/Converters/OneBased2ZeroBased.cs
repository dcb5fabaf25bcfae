using System;
using System.Windows.Data;

namespace mmUI.Converters
{
    /// <summary>
    /// Converts row indexes that are one-based to those that are zero-based
    /// and back. XAML classes are zero-based.
    /// </summary>
    public class OneBased2ZeroBased : IValueConverter {
        // From someone else to XAML.
        public object Convert(object value, Type targetType, object parameter,
                                   System.Globalization.CultureInfo culture) {
            // Assumes value is a boxed int; a 1-based row 3 becomes XAML row 2.
            return (int)value - 1;
        }

        // from XAML to someone else.
        public object ConvertBack(object value, Type targetType, object parameter,
                                       System.Globalization.CultureInfo culture) {
            // Reverses Convert, so XAML row 2 is returned as 3.
            return (int)value + 1;
        }
    }
}
