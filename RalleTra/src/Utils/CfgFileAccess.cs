using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.Reflection;

namespace RalleTra.Utils
{
    #region Заголовок класса

    /// <summary>
    /// Класс для чтения/записи данных из и в файл настроек
    /// </summary>

    #endregion
  

    public class CfgFileAccess
    {
        #region Методы и функции

        /// <summary>
        /// Записывает значение ключа в файл настроек (через kernel32); null вместо значения удаляет ключ, null вместо ключа - секцию
        /// </summary>
        /// <param name="Key">Имя записываемого ключа</param>
        /// <param name="Value">Его значение</param>
        public static void Write(string Key, string Value, string Section = null)
        {
            WritePrivateProfileString(Section ?? EXE, Key, Value, inifilename);
        }

        /// <summary>
        /// Возвращает значение ключа из файла
        /// </summary>
        /// <param name="Key">Имя ключа, значение которого нужно получить</param>
        /// <returns>Значения запрошенного ключа</returns>
        public static string Read(string Key, string Section = null)
        {
            // Uses the static file name, so this reads whichever file was named last by any
            // constructor call or cfgReadString. Unlike DeleteKey, a null Section is passed on as
            // is.
            CfgFileOld ci = new CfgFileOld(inifilename);
            return ci.getValue(Section, Key, false);

        }

        /// <summary>
        /// Удаляет ключ из файла настроек
        /// </summary>
        /// <param name="Key">Удаляемый ключ</param>
        public static void DeleteKey(string Key, string Section = null)
        {
            Write(Key, null, Section ?? EXE);
        }

        /// <summary>
        /// Удаляет Секцию из файла настроек
        /// </summary>
        /// <param name="Section">Удаляемая секция</param>
        /// 
        public static void DeleteSection(string Section = null)
        {
            Write(null, null, Section ?? EXE);
        }


        /// <summary>
        /// Возвращает, имеется ли запись key в файле настроек
        /// </summary>
        /// <param name="Key">Проверяемый ключ</param>
        /// <returns>true - если ключ записан, false - если отсутствует</returns>
        public static bool KeyExists(string Key, string Section = null)
        {
            // A key with an empty value counts as absent.
            return Read(Key, Section).Length > 0;
        }

        // Конструктор класса. Принимает в качестве параметра имя файла настроек, 
        // с которым следует работать
        // Если придать ini-файлу другое расширение, можно без проблем открывать и их
        public CfgFileAccess(string filename)
        {
            // The file name is static, so creating an instance redirects every static Read in the
            // process.
            inifilename = filename;
        }

        //! <summary>
        /// Читает начение из файла
        /// </summary>
        public static string cfgReadString(string filename, string sectionName, string keyName, string defaultVal = "")
        {
            string ret = defaultVal;
            try
            {
                // Overwrites the shared file name as a side effect. Any exception yields
                // defaultVal.
                inifilename = filename;
                if (KeyExists(keyName, sectionName)) ret = Read(keyName, sectionName);
            }
            catch { }
            return ret;
        }

        public static string cfgFastReadString(string filename, string sectionName, string keyName, string defaultVal = "")
        {
            // Reads through kernel32 directly, without CfgFile. Values longer than 8191 characters
            // are cut, since the buffer also holds the terminating NUL. A missing key gives
            // defaultVal.
            StringBuilder lpReturnedString = new StringBuilder(8192);
            GetPrivateProfileString(sectionName, keyName, defaultVal, lpReturnedString, 8192, filename);
            return lpReturnedString.ToString();
        }

        //! <summary>
        //! Write
        //! </summary>
        public static bool cfgWriteString(string filename, string sectionName, string keyName, string value)
        {
            bool ret = false;
            try
            {
                CfgFileOld ci = new CfgFileOld(filename, true);
                ret = ci.setValue(sectionName, keyName, value, false);
                // Any exception, including one from Save, returns false.
                ci.Save();
            }
            catch { ret = false; }
            return ret;
        }

        public static List<string> cfgGetSectionKeys(string filename, string sectionName)
        {
            List<string> emptyRes = new List<string>();
            try
            {
                // The section comes back as NUL-separated key=value lines in the system ANSI code
                // page and is cut at 2048 bytes.
                byte[] tb = new byte[2048];
                GetPrivateProfileSection(sectionName, tb, 2048, filename);
                string str = Encoding.Default.GetString(tb);
                string[] aa = str.Trim('\0').Split('\0');
                List<string> l = new List<string>();
                foreach (string s in aa)
                {
                    // An empty or missing section leaves one empty entry with no '='; such a line,
                    // like one cut at the end of the buffer, is no key and is skipped.
                    if (s.IndexOf("=") > 0)
                        l.Add(s.Substring(0, s.IndexOf("=")));
                }
                return l;
            }
            catch
            {
                return emptyRes;
            }
        }
        #endregion

        #region Поля класса
        //Объявляем необходимые функции из Kernel32

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern long WritePrivateProfileString(string Section,
        string Key, string Value, string FilePath);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(string Section,
                                                          string Key, string Default, StringBuilder RetVal,
                                                          int Size, string FilePath);

        // Объявляем чтение всех данных из определенной секции
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileSection(string lpAppName,
           byte[] lpszReturnBuffer, int nSize, string lpFileName);

        // Переменная, куда мы будем вносить путь и имя нашего ini-файла
        // Делаем статической, чтобы каждый раз не указывать путь и имя файла
        private static string inifilename;

        /// <summary>
        /// GetExecutingAssembly names the assembly containing this class, not the running program.
        /// </summary>
        static string EXE = Assembly.GetExecutingAssembly().GetName().Name;
        #endregion
    }

}
