/*
 * Makes the given culture the current culture and UI culture of the calling thread. It also sets
 * it as the default WPF language, so bindings format with it. Right-to-left cultures, and those
 * whose names begin with ar, fa, ur or ps, are forced to use the digits 0 to 9 instead of native
 * digits.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace RestaurantPOS
{
    public static class CultureHelper
    {
        public static void SetCulture(string cultureName)
        {
            var culture = new CultureInfo(cultureName);

            // The name prefixes catch these languages even when the culture does not report itself
            // as right to left.
            if (culture.TextInfo.IsRightToLeft ||
                culture.Name.StartsWith("ar") ||
                culture.Name.StartsWith("fa") ||
                culture.Name.StartsWith("ur") ||
                culture.Name.StartsWith("ps"))
            {
                // With substitution turned off and the native digits set to 0 to 9, a value such
                // as 12.5 is shown with plain ASCII digits.
                culture.NumberFormat.DigitSubstitution = DigitShapes.None;
                culture.NumberFormat.NativeDigits = new string[] { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9" };
            }

            // Every language, left-to-right ones too, becomes the program's culture
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;

            // WPF allows OverrideMetadata only once per type, so a second call to SetCulture in
            // the same process throws at this point.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
                new FrameworkPropertyMetadata(
                    XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
        }
    }
}
