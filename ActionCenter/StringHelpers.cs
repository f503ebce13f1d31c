/*
 * String and date formatting extensions used to build display text.
 */
using System;

namespace ActionCenter
{
    public static class StringHelpers
    {
        public static string AddSpacesToCamelCase(this string camelCaseString)
        {
            // Inserts a space before an uppercase letter that follows a lowercase one, or before
            // an uppercase letter that starts a lowercase run: "UtilityAlert" gives "Utility
            // Alert" and "ABCDef" gives "ABC Def".
            return System.Text.RegularExpressions.Regex.Replace(camelCaseString, "((?<=\\p{Ll})\\p{Lu})|((?!\\A)\\p{Lu}(?>\\p{Ll}))", " $0");
        }

        public static string GetDateWithoutTime(this DateTime date)
        {
            var dateString = date.ToString();

            return dateString.Split(' ')[0];
        }

        /// <summary>
        /// Takes 07292018 and returns 07/29/2018
        /// </summary>
        public static string HelpFormatDate(this string unformattedString)
        {
            try
            {
                // Input shorter than four characters throws and returns ""; exactly four, e.g.
                // "1234", gives "12/34/".
                var month = unformattedString.Substring(0, 2);
                var day = unformattedString.Substring(2, 2);
                var year = unformattedString.Substring(4);
                var formattedDate = $"{month}/{day}/{year}";

                return formattedDate;
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
