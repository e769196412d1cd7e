using RestaurantPOS.Resources;
using System.Globalization;
using System.Security.Policy;
using System.Text.RegularExpressions;

namespace RestaurantPOS
{
    public class Utils
    {
        /// <summary>
        /// Returns the first number found, e.g. "Total 12.50 due" gives 12.50; with no digits it
        /// returns 0.
        /// </summary>
        public static decimal ExtractNumber(string input)
        {
            // This regex pattern matches one or more digits, optionally followed by a decimal point and more digits.
            Match match = Regex.Match(input, @"\d+(\.\d+)?");
            if (match.Success)
            {
                return decimal.Parse(match.Value,CultureInfo.InvariantCulture);
            }
            return 0;
        }

    }
}
