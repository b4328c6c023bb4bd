/*
 * Static helpers with no shared state, in three groups. The first parses strings into int, double
 * or TimeSpan and returns a caller-given default instead of throwing; the DataTable overloads read
 * the first cell and hand its text to the string overloads. The second computes calendar
 * boundaries for weeks, months, quarters and years, plus today's date taken from the server time
 * through QueryTools. The third writes Roman numerals.
 */
using System;
using System.Data;
using System.Globalization;
using RalleTra.Utils.DB;

namespace RalleTra.Utils {
    public class GeneralTools {
        /// <summary>
        /// Tauscht zwei Variablen desselben Typs. Gibt true zurück falls erfolgreich, ansonsten false.
        /// </summary>
        public static bool Swap<T>(ref T a, ref T b) {
            try {
                T temp = a;
                a = b;
                b = temp;
                return true;
            } catch {
                return false;
            }
        }

        public static int ToInt(string Input) {
            return ToInt(Input, 0);
        }

        public static int ToInt(string Input, int Default) {
            if (String.IsNullOrEmpty(Input))
                return Default;
            // Commas become dots before an invariant int.Parse, which rejects a decimal point, so
            // "3,0" becomes "3.0" and yields Default, while " -42 " still parses to -42.
            Input = Input.Replace(",", ".");
            try {
                return int.Parse(Input, System.Globalization.CultureInfo.InvariantCulture);
            } catch {
                return Default;
            }
        }

        public static int ToInt(DataTable Table) {
            return ToInt(Table, 0);
        }

        public static int ToInt(DataTable Table, int Default) {
            // Only the first column of the first row is read. A DBNull cell turns into an empty
            // string and so gives Default.
            if (Table == null || Table.Rows.Count == 0) return Default;
            string input = Table.Rows[0][0].ToString();
            return ToInt(input, Default);
        }

        public static double ToDouble(string Input) {
            return ToDouble(Input, 0.0d);
        }

        public static double ToDouble(string Input, double Default) {
            if (String.IsNullOrEmpty(Input))
                return Default;
            // Expects German notation: dots are dropped as thousands separators and the comma
            // becomes the decimal point, so "1.234,5" becomes "1234.5". A value written as "1.5"
            // is read as 15.
            Input = Input.Replace(".", "").Replace(",", ".");
            try {
                return double.Parse(Input, CultureInfo.InvariantCulture);
            } catch {
                return Default;
            }
        }

        public static double ToDouble(DataTable Table) {
            return ToDouble(Table, 0.0d);
        }

        public static double ToDouble(DataTable Table, double Default) {
            if (Table == null || Table.Rows.Count == 0) return Default;
            string input = Table.Rows[0][0].ToString();
            return ToDouble(input, Default);
        }

        public static TimeSpan ToTimeSpan(string Input) {
            return ToTimeSpan(Input, new TimeSpan(0, 0, 0));
        }

        public static TimeSpan ToTimeSpan(string Input, TimeSpan Default) {
            // Only null returns early. An empty or malformed string makes TimeSpan.Parse throw,
            // and the catch returns Default. The invariant form is "1:30:00" or "2.03:00:00" for
            // days.hours:minutes:seconds.
            if (Input == null)
                return Default;
            try {
                return TimeSpan.Parse(Input, CultureInfo.InvariantCulture);
            } catch {
                return Default;
            }
        }

        public static DateTime GetStartOfWeek(DateTime DateTime) {
            DateTime entryDate = DateTime;
            // Steps back one day at a time, at most six steps, and keeps the time of day. A
            // Thursday goes back three days, and a Monday comes back unchanged.
            while (entryDate.DayOfWeek != DayOfWeek.Monday)
                entryDate = entryDate.AddDays(-1);
            return entryDate;
        }

        public static DateTime GetEndOfWeek(DateTime DateTime) {
            DateTime entryDate = DateTime;
            // Steps forward to the Sunday, so a week runs from Monday to Sunday.
            while (entryDate.DayOfWeek != DayOfWeek.Sunday)
                entryDate = entryDate.AddDays(1);
            return entryDate;
        }

        public static DateTime GetToday() {
            DateTime? serverTime = QueryTools.GetServerTime();
            // Without a server time, the local date is used; either way the time is midnight.
            if (serverTime == null)
                return DateTime.Today;
            return serverTime.Value.Date;
        }

        public static DateTime GetStartOfMonth(DateTime DateTime) {
            return new DateTime(DateTime.Year, DateTime.Month, 1);
        }

        public static DateTime GetEndOfMonth(DateTime DateTime) {
            DateTime endOfMonth;
            // The first of the month plus one month minus one day gives the last day: February
            // 2024 becomes March 1, then February 29. The result is at midnight.
            var temp = (new DateTime(DateTime.Year, (DateTime.Month), 1));
            temp = temp.AddMonths(1);
            endOfMonth = temp.AddDays(-1);
            return new DateTime(endOfMonth.Year, endOfMonth.Month, endOfMonth.Day);
        }

        public static DateTime GetStartOfQuarter(DateTime DateTime) {
            int quarterMonth = 1;
            // The month is mapped to its quarter's first month, so May maps to 4 and gives April
            // 1. Month is always 1 to 12, so one case always matches.
            switch (DateTime.Month) {
                case 1:
                case 2:
                case 3:
                    quarterMonth = 1;
                    break;
                case 4:
                case 5:
                case 6:
                    quarterMonth = 4;
                    break;
                case 7:
                case 8:
                case 9:
                    quarterMonth = 7;
                    break;
                case 10:
                case 11:
                case 12:
                    quarterMonth = 10;
                    break;
            }

            return new DateTime(DateTime.Year, quarterMonth, 1);
        }

        public static DateTime GetStartOfYear(DateTime DateTime) {
            return new DateTime(DateTime.Year, 1, 1);
        }

        public static DateTime GetStartOfYear(int year) {
            return new DateTime(year, 1, 1);
        }

        public static DateTime GetEndOfYear(DateTime DateTime) {
            // Gives December 31 at midnight, not the end of that day.
            return new DateTime(DateTime.Year, 12, 31);
        }

        public static DateTime GetEndOfYear(int year) {
            return new DateTime(year, 12, 31);
        }

        public static string ToRoman(int number) {
            // Outside 1 to 3999 the result is empty. This check also ends the recursion, since the
            // subtraction eventually reaches 0.
            if ((number < 1) || (number > 3999)) return string.Empty;
            // Greedily takes the largest value that fits, including the subtractive pairs, and
            // recurses on the rest: 1994 gives M, CM, XC, IV, which is "MCMXCIV".
            if (number >= 1000) return "M" + ToRoman(number - 1000);
            if (number >= 900) return "CM" + ToRoman(number - 900);
            if (number >= 500) return "D" + ToRoman(number - 500);
            if (number >= 400) return "CD" + ToRoman(number - 400);
            if (number >= 100) return "C" + ToRoman(number - 100);
            if (number >= 90) return "XC" + ToRoman(number - 90);
            if (number >= 50) return "L" + ToRoman(number - 50);
            if (number >= 40) return "XL" + ToRoman(number - 40);
            if (number >= 10) return "X" + ToRoman(number - 10);
            if (number >= 9) return "IX" + ToRoman(number - 9);
            if (number >= 5) return "V" + ToRoman(number - 5);
            if (number >= 4) return "IV" + ToRoman(number - 4);
            if (number >= 1) return "I" + ToRoman(number - 1);
            return string.Empty;
        }
    }
}
