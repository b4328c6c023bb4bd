/*
 * Converts between number strings that use a comma as the decimal mark and a dot for thousands and
 * nullable doubles, and adds or multiplies lists of such strings. String2Double strips the
 * thousands mark, turns the decimal comma into a dot and parses with the invariant culture. Add
 * and Multi fold those parsed values and format the total through Double2String, and return null
 * as soon as one element fails to parse.
 */
using System;
using System.Globalization;

namespace RalleTra.Utils
{
    public class Evaluate
    {
        /// <summary>
        /// The delimiters are fixed here and the result is always true, so both getters return
        /// these values.
        /// </summary>
        private static bool getDelimiter(out string deciDelim, out string thousandDelim)
        {
            deciDelim = ",";
            thousandDelim = ".";

            return true;
        }

        private static string getDeciDelim()
        {
            string deciDelim, thousandDelim;

            if (Evaluate.getDelimiter(out deciDelim, out thousandDelim))
                return deciDelim;
            else
                return "";
        }

        private static string getThousandDelim()
        {
            string deciDelim, thousandDelim;

            if (Evaluate.getDelimiter(out deciDelim, out thousandDelim))
                return thousandDelim;
            else
                return "";
        }

        public static string Double2String(double? val, int nk)
        {
            string theVal = "";

            if (val != null)
            {
                // Builds a pattern such as "{0:N2}", which formats with digit grouping and nk
                // decimals in the current culture.
                string format = "{0:N" + nk.ToString();

                format += "}";

                theVal = string.Format(format, val);
            }

            return theVal;
        }

        private static bool validNumber(string val)
        {
            bool validVal = false;

            if (val == "")
                return validVal;

            // Removing the thousands mark first matters: "1.234,5" becomes "1234,5" and then
            // "1234.5", whereas swapping the comma first would produce a dot that then gets
            // stripped.
            val = val.Replace(Evaluate.getThousandDelim(), "");
            val = val.Replace(Evaluate.getDeciDelim(), ".");

            try
            {
                Convert.ToDouble(val);

                validVal = true;
            }
            catch (Exception)
            {
            }

            return validVal;
        }

        public static double? String2Double(string val)
        {
            double? res = null;

            // An empty string yields null rather than zero.
            if (val == "")
                return res;

            val = val.Replace(Evaluate.getThousandDelim(), "");
            val = val.Replace(Evaluate.getDeciDelim(), ".");

            try
            {
                // Invariant parsing expects the dot that the replacements above produced.
                res = double.Parse(val, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                res = null;
            }
            catch (OverflowException)
            {
                res = null;
            }

            return res;
        }

        public static string Add(string[] values, int nk)
        {
            double? val = null;

            // Starting at 0 means an empty array formats as zero.
            double? result = 0;

            for (int i = 0; i < values.Length; i++)
            {
                val = Evaluate.String2Double(values[i]);

                // One unparsable element makes the whole sum null.
                if (val == null)
                    return null;

                result = result + val;
            }

            return Evaluate.Double2String(result, nk);
        }

        public static string Add(string val1, string val2, int nk)
        {
            return Evaluate.Add(new string[] { val1, val2 }, nk);
        }

        public static string Multi(string[] values, int nk)
        {
            double? val = null;

            // Starting at 1 means an empty array formats as one.
            double? result = 1;

            for (int i = 0; i < values.Length; i++)
            {
                val = Evaluate.String2Double(values[i]);

                if (val == null)
                    return null;

                result = result * val;
            }

            return Evaluate.Double2String(result, nk);
        }

        public static string Multi(string val1, string val2, int nk)
        {
            return Evaluate.Multi(new string[] { val1, val2 }, nk);
        }
    }
}
