using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RestaurantPOS.Converters
{
    // Shows money as "{CurrencyCode} {value:N2}" in the grids and reads such a text back for the editable Price column.
    public class CurrencyCodeConverter : IValueConverter
    {
        /// <summary>
        /// Empty means no prefix is written or stripped; the output then starts with a space, e.g.
        /// " 12.50".
        /// </summary>
        public string CurrencyCode { get; set; } = "";

        public object? Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case decimal d: return $"{CurrencyCode} {d:N2}";
                case double dbl: return $"{CurrencyCode} {dbl:N2}";
                case int i: return $"{CurrencyCode} {i:N2}";
                default: return value?.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string? text = value?.ToString()?.Trim();
            // An empty cell yields UnsetValue, so the Price column never receives a value from it.
            if (string.IsNullOrEmpty(text))
                return DependencyProperty.UnsetValue;

            // Strips a leading code in any case, so "usd 12.50" reads back as "12.50" when
            // CurrencyCode is "USD".
            if (!string.IsNullOrEmpty(CurrencyCode) && text.StartsWith(CurrencyCode, StringComparison.OrdinalIgnoreCase))
                text = text.Substring(CurrencyCode.Length).Trim();

            // The current culture is tried first. The invariant culture is the fallback, so text
            // in either format parses.
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out decimal result) ||
                decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out result))
                return result;

            // DoNothing keeps the previous source value when the text is not a number.
            return Binding.DoNothing;
        }
    }
}
