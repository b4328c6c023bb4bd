/*
 * Appends debug text to the file named by SetDebugFile and, through WriteAll, also to the console;
 * output stays off until that call or SetActive(true). Write alone touches the file, and the other
 * writers add a time prefix and a CRLF ending around it.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
namespace RalleTra.Utils
{
    public static class Debug
    {
        private static string debugfile;
        private static bool active = false;
        public static void SetDebugFile(string filename)
        {
            debugfile = filename;
            active = true;
            // Creates the folder of the path so the first append cannot fail on a missing
            // directory.
            if (!FileOp.DirExists(FileStr.LfwPfad(debugfile)))
                FileOp.ForceDirs(FileStr.LfwPfad(debugfile));
        }
        public static void SetActive(bool offOn)
        {
            active = offOn;
        }
        /// <summary>
        /// Locks the class per call, so the three Write calls of one WriteLine can be split by
        /// other threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Write(string s, params Object[] args)
        {
            int repeat = 1;
            if (active)
            {
                while (repeat > 0)
                {
                    try
                    {
                        using (FileStream fileStream = new FileStream(debugfile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                        using (StreamWriter streamWriter = new StreamWriter(fileStream))
                        {
                            // Formatting only with arguments lets exception text with braces pass
                            // unchanged.
                            if (args.Length > 0)
                                s = string.Format(s, args);
                            streamWriter.Write(s);
                            repeat = 0;
                        }
                    }
                    catch
                    {
                        // Any open or write error drops the text silently; either branch ends the
                        // loop after one pass.
                        repeat = 0;
                    }
                }
            }
        }
        public static void WriteLine(string s, params Object[] args)
        {
            if (active)
            {
                Write(string.Format("{0:HH:mm:ss.fff} ", DateTime.Now));
                Write(s, args);
                Write("\r\n");
            }
        }
        public static void WriteAll(string s, params Object[] args)
        {
            if (active)
            {
                Write(string.Format("{0:HH:mm:ss.fff} ", DateTime.Now));
                Write(s, args);
                Write("\r\n");
                if (args.Length == 0)
                    Console.WriteLine(s);
                else
                    Console.WriteLine(s, args);
            }
        }
        public static void WriteExeption(Exception exception)
        {
            WriteAll(exception.ToString());
        }
    }
}
