using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace RalleTra.Utils
{
    
    /// <summary>
    /// Helper class for string functions
    /// </summary>
    public static class Strop
    {
        private static string oldSCID = "";
        private static Random randomizer = new Random();
        private static long oldTicks = 0;
        private static object thisLock = new object();

        /// <summary>
        /// Get ticks since 00:00:00
        /// </summary>
        /// <returns></returns>
        private static long getTicks()
        {
            DateTime d1 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            TimeSpan pastTicks = DateTime.Now - d1;
            return pastTicks.Ticks;
        }

        /// <summary>
        /// Get unique id as string
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string GetUniqueID()
        {
            long ticks;
            lock (thisLock)
            {
                ticks = getTicks();
                if (ticks <= oldTicks)
                    ticks = oldTicks + 1; //to avoid multithread problem
                oldTicks = ticks;
                return String.Format("{0:yyyyMMdd}", DateTime.Today) +
                     String.Format("{0:000000000000}", ticks);
            }
        }

        /// <summary>
        /// Returns true if string newKCVersion is higher than currentKCVersion
        /// </summary>
        /// <param name="newKCVersion"></param>
        /// <param name="currentKCVersion"></param>
        /// <returns></returns>
        public static bool VersionIsNewer(string newKCVersion, string currentKCVersion)
        {
            //1.1.1.1234 >= 1.1.1.1234
            if (String.IsNullOrEmpty(newKCVersion) || String.IsNullOrEmpty(currentKCVersion))
                return true;
            char[] delimiterChars = { '.' };
            string[] newVersionParts = newKCVersion.Split(delimiterChars);
            string[] oldVersionParts = currentKCVersion.Split(delimiterChars);
            if ((newVersionParts.Length != 4) || (oldVersionParts.Length != 4))
                return true;
            for (int I = 0; I < 4; I++)
            {
                int newVersionPart, oldVersionPart;
                if ((Int32.TryParse(newVersionParts[I], out newVersionPart)) &&
                    (Int32.TryParse(oldVersionParts[I], out oldVersionPart)))
                {
                    if (newVersionPart > oldVersionPart) return true;
                    if (newVersionPart < oldVersionPart) return false;
                    // newVersionPart ist gleich oldVersionPart
                }
                else
                    return true;
            }
            return false; //gleich ist auch nicht neuer
        }

        private static string getSCID()
        {
            DateTime d1 = new DateTime(DateTime.Today.Year, DateTime.Today.Month, DateTime.Today.Day, 0, 0, 0);
            TimeSpan pastTicks = DateTime.Now - d1;

            string SCID = String.Format("{0}", DateTime.Today.Day + 100 * DateTime.Today.Month + 10000 * DateTime.Today.Year);
            string ticks = String.Format("{0:000000000000}", pastTicks.Ticks);
            SCID += ticks.Substring(0, Math.Min(ticks.Length - 2, 7)); // 7 Pos
            SCID = SCID.ToUpper();
            return SCID;
        }

        /// <summary>
        /// Get a unique 15-digit SCID(short collisions unlikely id) for current date and time
        /// </summary>
        /// <remarks>
        /// new scid is generated during each call, so identical scids are impossible
        /// </remarks>
        /// <returns></returns>
        public static string GetUniqueSCID()
        {
            lock (thisLock)
            {
                string SCID = getSCID();
                while (oldSCID.Equals(SCID))
                    SCID = getSCID();
                oldSCID = SCID;
                return SCID;
            }
        }

        const string U64 = "qwertzuiopasdfghjklyxcvbnm.QWERTZUIOPASDFGHJKLYXCVBNM$0123456789";

        /// <summary>
        /// Generate a random text, long sNumberCharacters up to 255 characters
        /// </summary>
        /// <param name="sNumberCharacters"></param>
        /// <returns></returns>
        public static string GetRandomText(Int16 sNumberCharacters = -1)
        {
            if (sNumberCharacters < 0)
                sNumberCharacters = (Int16)randomizer.Next(1, 254);
            string sRndText = String.Empty;
            for (Int16 I = 0; I < sNumberCharacters; I++)
                sRndText += Convert.ToChar(Convert.ToInt32(Math.Floor(26 * randomizer.NextDouble() + 65)));
            return sRndText;
        }

        /// <summary>
        /// Add two single quotes to string (AQS -> add quotes, S stands for 'string') as needed for sql queries
        /// </summary>
        /// <param name="InputString">"Transmission will fail!"</param>
        /// <returns>"'Transmission will fail!'"</returns>
        public static string AQS(string InputString, bool EmptyStringForNull)
        {
            if (InputString != null)
                return "'" + InputString.Replace("'", "''") + "'";
            else if (EmptyStringForNull)
                return "''";
            else return null;
        }

        /// <summary>
        /// Add two single quotes to string (AQS -> add quotes, S stands for 'string') as needed for sql queries
        /// </summary>
        /// <param name="InputString">"Transmission will fail!"</param>
        /// <returns>"'Transmission will fail!'"</returns>
        public static string AQS(string InputString)
        {
            return AQS(InputString, false);
        }



        /// <summary>
        /// Nomiere(alisiere) Zeichenkette, bei der Suche und beim Sortieren zu benutzen
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Normiere(string s)
        {
            return s.ToUpper();
        }

        /// <summary>
        /// String Vergleich zweier Strings s1 und s2
        /// </summary>
        /// <param name="s1"></param>
        /// <param name="s2"></param>
        /// <returns></returns>
        public static bool Same(string s1, string s2)
        {
            if ((s1 == null) && (s2 == null))
                return true;
            if ((s1 == null) || (s2 == null))
                return false;

            return Normiere(s1).Equals(Normiere(s2));
        }


        /// <summary>
        /// If source is not empty, c is added before str will be added; if source is empty, str only will be returned
        /// </summary>
        /// <param name="str"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string AppendChar(string source, string str, char c)
        {
            if (source == string.Empty)
                return str;
            else
                return source + c + str;
        }

        /// <summary>
        /// If source is not empty, comma and str will be added; if source is empty, str only will be returned
        /// </summary>
        /// <param name="str"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string AppendComma(string source, string str)
        {
            return AppendChar(source, str, ',');
        }

        public static string CommaSeparated(List<string> liste, string delim = ",")
        {
            if (liste == null)
                return null;
            if (liste.Count == 0)
                return "";
            return string.Join(delim, liste);
        }


        /// <summary>
        /// Fuell_l string with fuellstr from left until maxlength length is reached
        /// </summary>
        /// <param name="str">"1"</param>
        /// <param name="maxlength">2</param>
        /// <param name="fuellstr">"0"</param>
        /// <returns>"01"</returns>
        public static string Fuell_l(string str, int maxlength, string fuellstr)
        {
            string ret = str;
            while (ret.Length < maxlength)
            {
                ret = fuellstr + ret;
            }
            if (ret.Length > maxlength)
                return ret.Substring(ret.Length - maxlength);
            else return ret;
        }

        /// <summary>
        /// If string starts with "@", string will be unencrypted
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Decode(string str)
        {
            if (str.StartsWith("@"))
            {
                str = str.Substring(1, str.Length - 1);
                var base64EncodedBytes = Convert.FromBase64String(str);
                str = Encoding.UTF8.GetString(base64EncodedBytes);
            }
            return str;
        }

        /// <summary>
        /// encode string with "@" (optimized for md5 tokens)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string Encode(string str)
        {

            var plainTextBytes = Encoding.UTF8.GetBytes(str);
            var encrypted = Convert.ToBase64String(plainTextBytes);
            return "@" + encrypted;
        }


        /// <summary>
        /// If string starts with "@", string will be unencrypted; "@" must not only be a standard character (optimized for belsavia)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string DecodeSC(string str, string key)
        {
            if (str.StartsWith("@"))
            {
                str = encode(str.Substring(1, str.Length - 1), key);
            }

            return str;

        }

        /// <summary>
        /// Encode or unencode crypttext
        /// </summary>
        /// <param name="cryptText"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        private static string encode(string cryptText, string code)
        {
            int I = 0, wkZchBin, B, ElemBin, ZchBin;
            string Bsh, PwLang = "", Bin;
            char Zchn;
            byte iB, iBsh;

            while (I < cryptText.Length - 1)
            {
                Zchn = cryptText[I];
                wkZchBin = U64.IndexOf(Zchn);
                ElemBin = U64.IndexOf(cryptText[I + 1]);
                if (ElemBin < 0)
                    ElemBin = 0;

                ZchBin = (64 * wkZchBin + ElemBin);
                PwLang += ZchBin.ToString("X3"); // einmal verschüsseln und Hex in String ablegen
                I = I + 2;
            }

            string retstr = "";
            I = 0;

            Bsh = "";
            while (Bsh.Length < PwLang.Length)
            {
                Bsh += code;
            }
            B = 255;

            while ((I < PwLang.Length - 1) && (B != 0))
            {
                Zchn = Bsh[I / 2];
                Bin = "0x" + PwLang[I] + PwLang[I + 1];
                Int32 i = Convert.ToInt32(Bin, 16);
                iB = (byte)Zchn;
                iBsh = (byte)i;
                B = (byte)(iB ^ iBsh);    // hier wird gecrypted  
                if (B != 0)
                    retstr += (char)B;
                I = I + 2;
            }

            return retstr;
        }

        static bool checkDateStr(string datestr)
        {
            bool ret = false;
            string[] strParts = datestr.Split('-'); //YYYY-MM-DD

            if (strParts.Length == 3)
            {
                try
                {
                    int jahr = Convert.ToInt32(strParts[0]);
                    int monat = Convert.ToInt32(strParts[1]);
                    int tag = Convert.ToInt32(strParts[2]);
                    DateTime dt = new DateTime(jahr, monat, tag); // create datetime and check for errors
                    // datetime created fine -> string is ok
                    ret = true;
                }
                catch
                {
                    ret = false; // invalid date
                }
            }
            return ret;
        }

        /// <summary>
        /// Check if string is valid DateTime and return DateTime object in this case
        /// </summary>
        /// <param name="datestr"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static bool TryGetDateTime(string datestr, out DateTime dt)
        {
            bool ret = false;
            dt = DateTime.Today;

            if (datestr.IndexOf(" ") > -1) //remove time portion of string
                datestr = datestr.Substring(0, datestr.IndexOf(" "));

            string[] strParts = datestr.Split('.'); //DD.MM.YYYY  or D.M.YY

            if (strParts.Length == 3)
            {
                try
                {

                    int jahr = Convert.ToInt32(strParts[2]);
                    if (jahr < 100)
                        if (jahr > 50)
                            jahr += 1900;
                        else
                            jahr += 2000;
                    int monat = Convert.ToInt32(strParts[1]);
                    int tag = Convert.ToInt32(strParts[0]);
                    dt = new DateTime(jahr, monat, tag); // create datetime and check for errors
                    // datetime created fine -> string is ok
                    ret = true;
                }
                catch
                {
                    ret = false; // invalid date
                }
            }

            return ret;

        }

        /// <summary>
        /// Convert a string in "DD.MM.YYYY" format to DateTime object
        /// </summary>
        /// <param name="datestr"></param>
        /// <returns></returns>
        public static DateTime? DateStr2DateTime(string datestr)
        {
            DateTime dt;
            if (!String.IsNullOrEmpty(datestr) && TryGetDateTime(datestr, out dt))
                return dt;
            return null;
        }

        public static string DateTime2DateStr(DateTime? datetime)
        {
            if (datetime == null)
                return "";
            return Fuell_l(datetime.Value.Day.ToString(), 2, "0") + "." +
                  Fuell_l(datetime.Value.Month.ToString(), 2, "0") + "." +
                  Fuell_l(datetime.Value.Year.ToString(), 4, "0");
        }

        public static string DateTime2DateTimeStr(DateTime? datetime)
        {
            if (datetime == null)
                return "";
            return DateTime2DateStr(datetime) + " " + Fuell_l(datetime.Value.Hour.ToString(), 2, "0") +
                ":" + Fuell_l(datetime.Value.Minute.ToString(), 2, "0") +
                ":" + Fuell_l(datetime.Value.Second.ToString(), 2, "0");
        }

        /// <summary>
        /// Replace "," with "." in string to use with SQL
        /// </summary>
        /// <param name="DoubleStr"></param>
        /// <returns></returns>
        public static string GetSQLDoubleStr(double DoubleStr)
        {
            return (DoubleStr.ToString().Replace(",", "."));
        }

        /// <summary>
        /// Convert string to MD5 hash
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string GetMD5Hash(string input)
        {
            // Create an MD5 hasher.
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.Default.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int I = 0; I < data.Length; I++)
            {
                sBuilder.Append(data[I].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        public static string Str2Pwd(string str)
        {
            if (str.StartsWith("@"))  //dann ist's schon ein belsavia-encriptedes Passwort
                return str;
            return "@" + GetMD5Hash(str);
        }

        public static bool ArePasswordsEqual(string pwd1, string pwd2)
        {
            return Str2Pwd(pwd1) == Str2Pwd(pwd2);
        }

        /// <summary>
        /// Compress date to dd.mm.yyyy
        /// </summary>
        /// <param name="DateTime"></param>
        /// <returns></returns>
        public static string GetDateStr(DateTime DateTime)
        {
            return (Fuell_l(DateTime.Day.ToString(), 2, "0") + "." + Fuell_l(DateTime.Month.ToString(), 2, "0") + "." + DateTime.Year.ToString());
        }

        public static List<string> GetSearchInput(string Input)
        {
            List<string> Output = new List<string>();

            var options = RegexOptions.None;
            string pattern = "\"([^\"]*)\"|'([^']*)'|(\\w+|/|\\\\|\\+|\\-|\\.|\\,|\\!|\\?|\\<|\\>|\\;|\\:)+";
            MatchCollection matches = Regex.Matches(Input, pattern, options);
            //<link src="http://stackoverflow.com/questions/171480/regex-grabbing-values-between-quotation-marks">**</link>
            foreach (Match match in matches)
            {
                string s = match.Value;
                if (s.StartsWith("\"") && s.StartsWith("\""))
                {
                    s = s.Substring(1, s.Length - 2);
                }
                else if (s.StartsWith("'") && s.StartsWith("'"))
                {
                    s = s.Substring(1, s.Length - 2);
                }
                Output.Add(s);
            }

            return Output;
        }

        /// <summary>
        /// Returns true if the expression matches the pattern, where the expression may contain "%" and "_" as placeholders for multiple arbitrary characters / 1 arbitrary character, respectively.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <see ref="http://stackoverflow.com/questions/52752/wildcard-pattern-matching-in-net"/>
        /// <returns></returns>
        public static bool IsLike(string input, string pattern)
        {
            // Turn the pattern into regex pattern, and match the whole string with ^$
            var regexPattern = "^" + Regex.Escape(pattern) + "$";

            // Add support for % and _.
            regexPattern = regexPattern.Replace("%", ".*?").Replace("_", ".");

            // Add support for [a-z], [abc] and [^a-z], [^abc].
            regexPattern = regexPattern.Replace("\\[", "[").Replace("\\]", "]").Replace("\\^", "^");

            return Regex.IsMatch(input, regexPattern);
        }

        public static string FormatDouble(string formatString, double zahl)
        {
            if (formatString == "") return String.Format("{0:N2}", zahl);
            if (!formatString.StartsWith("{")) return String.Format(formatString, zahl);

            string[] formats = formatString.Split(';');
            string posFormat = "";
            string negFormat = "";
            string zeroFormat = "";
            if (formats.Length == 0)
            {
                posFormat = "{0:N2}";
                negFormat = "{0:N2}";
                zeroFormat = "{0:N2}";
            }
            else if (formats.Length == 1)
            {
                posFormat = formats[0];
                negFormat = posFormat;
                zeroFormat = posFormat;
            }
            else if (formats.Length == 2)
            {
                posFormat = formats[0];
                negFormat = formats[1];
                zeroFormat = posFormat;
            }
            else
            {
                posFormat = formats[0];
                negFormat = formats[1];
                zeroFormat = formats[2];
            }

            if (zahl > 0)
                return (posFormat == "@") ? "" : String.Format(posFormat, zahl);
            else if (zahl == 0)
                return (zeroFormat == "@") ? "" : String.Format(zeroFormat, zahl);
            else
                return (negFormat == "@") ? "" : String.Format(negFormat, zahl);
        }

        public static string Multi(char c, int count)
        {
            return new string(c, count);
        }

        public static string Multi(string zchFolge, int count)
        {
            string ret = "";
            for (int I = 0; I < count; I++)
            {
                ret += zchFolge;
            }
            return ret;
        }

        public static string RemoveLetters(string str)
        {
            string ret = "";
            foreach (Char zch in str)
            {
                if ("01234567890.,-+".IndexOf(zch) >= 0)
                    ret += zch;
            }
            return ret;
        }
        static string ELLIPSIS = "...";
        public static string Ellipsis(string str, int len)
        {
            if (String.IsNullOrEmpty(str))
                return null;
            if ((str.Length <= len) || (str.Length < ELLIPSIS.Length))
                return str;
            return str.Substring(0, len - ELLIPSIS.Length) + ELLIPSIS;
        }

        public static string MultiLineToSingleLine(string str, int maxlen)
        {
            var sb = new StringBuilder(str, str.Length).Replace('\n', ' ').Replace('\r', ' ');
            if (maxlen == -1)
                return sb.ToString();
            else return Strop.Ellipsis(sb.ToString(), maxlen);
        }

    }
}
