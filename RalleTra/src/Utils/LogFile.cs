using System;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;

namespace RalleTra.Utils
{
	/// <summary>
	/// Schreibt Texte in eine Logdatei.
	/// </summary>
	public static class LogFile
	{
		/// <summary>
		/// Aktiviert vor jedem Schreiben die Größenprüfung und den Wechsel der Logdatei.
		/// </summary>
		public static bool FOR_KCIMPORT = false;

		/// <summary>
		/// Intern zur Ablage des Namens.
		/// </summary>
		private static string debugfile;
		/// <summary>
		/// Number of the next rolled-over log file; counts up from 1 per process.
		/// </summary>
		private static int logCount = 1;

		/// <summary>
		/// Setzt den Namen der Logdatei, in die geschrieben wird.
		/// </summary>
		/// <param name="filename">Der Name der zu setzenden Logdatei</param>
		public static void SetDebugFile(string filename, string val)
		{
			// Writing the version line replaces any existing content, so every call starts a fresh
			// log.
			debugfile = filename;

			if (!FileOp.DirExists(FileStr.LfwPfad(debugfile)))
				FileOp.ForceDirs(FileStr.LfwPfad(debugfile));
			File.WriteAllText(debugfile, string.Format("Versionsnummer: {0}\n", val));
		}

		/// <summary>
		/// Schreibt den Parameter an die Debugdatei.
		/// </summary>
		/// <param name="s">Der hinzuzufügende Text</param>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public static void Write(string s, params Object[] args)
		{
			// The size check runs before writing, so a switch of file takes effect for this text
			// already.
			if (FOR_KCIMPORT)
				CheckFileAndSize();

			// Nothing is written until SetDebugFile has set a name.
			if (String.IsNullOrEmpty(debugfile)) return;
			int repeat = 1;
			while (repeat > 0)
			{

				// Only one attempt is made: both paths set repeat to 0, and write errors are
				// swallowed.
				try
				{
					using (FileStream fileStream = new FileStream(debugfile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
					using (StreamWriter streamWriter = new StreamWriter(fileStream))
					{
						// Formatting happens only with arguments, so plain text containing braces
						// is written unchanged.
						if (args.Length > 0)
							s = String.Format(s, args);
						streamWriter.Write(s);
						repeat = 0;
					}
				}
				catch
				{
					repeat = 0;
				}
			}
		}

		/// <summary>
		/// Schreibt den Parameter gefolgt von einer neuen Zeile an die Debugdatei.
		/// </summary>
		/// <param name="s">Der hinzuzufügende Text</param>
		public static void WriteLine(string s, params Object[] args)
		{
			Write(s, args);
			// The line break is a separate locked call, so another thread's text can land between
			// text and newline.
			Write("\r\n");
		}

		private static void CheckFileAndSize()
		{
			string fname = string.Empty;

			if (File.Exists(debugfile))
			{
				FileInfo file = new FileInfo(debugfile);

				// 10485760 bytes is 10 × 1024 × 1024.
				if (file.Length >= 10485760) // 10 MB
				{

					// The previous counter, as many digits as it had, is cut off the name and
					// replaced by the new one, as in app3 becoming app4.log; the first file has no
					// counter, so app becomes app1.log.
					if (logCount < 10)
					{
						fname = FileStr.NurName(debugfile);
						string firstPart = fname.Substring(0, fname.Length - (logCount > 1 ? 1 : 0));
						
						debugfile = file.Directory + "\\" + firstPart + logCount + ".log";
						logCount++;
					}
					else if (logCount > 9 && logCount < 100)
					{
						fname = FileStr.NurName(debugfile);
						string firstPart = fname.Substring(0, fname.Length - (logCount > 10 ? 2 : 1));
						
						debugfile = file.Directory + "\\" + firstPart + logCount + ".log";
						logCount++;
					}
					else
					{
						fname = FileStr.NurName(debugfile);
						string firstPart = fname.Substring(0, fname.Length - (logCount > 100 ? 3 : 2));

						debugfile = file.Directory + "\\" + firstPart + logCount + ".log";
						logCount++;
					}
				}
			}
		}

	}
}
