using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalleTra.Utils;
using System.Threading;
using System.IO;

namespace RalleTra.Utils.DB
{
	/// <summary>
	/// Aktualisiert periodisch die Zeitstempel der gesperrten Datensätze
	/// </summary>
	public class UpdateDB
	{
		/// <summary>
		/// Obj zum locken im Multithreading
		/// </summary>
		private static readonly object locker = new object();


		/// <summary>
		/// Builds a comma-separated list of quoted ids for an IN clause. Empty ids add no value.
		/// </summary>
		private static string getFieldIds(List<string> ids)
		{
			string res = string.Empty;
			foreach (string id in ids)
			{
				if (id == string.Empty)
					continue;

				// A comma goes only between values.
				if (res != string.Empty)
					res += ",";
				res += Strop.AQS(id);
			}
			return res;
		}
		private static string GetFilename()
		{
			DBSource datasource = QueryTools.Datasource;
			// First throws InvalidOperationException if the connection string has no Data Source
			// part.
			if (datasource != null && !string.IsNullOrEmpty(datasource.ConStr.Split(';').First(x => x.ToUpper().StartsWith("DATA SOURCE")).Split('=').GetValue(1).ToString()))
			{
				string source = datasource.ConStr.Split(';').First(x => x.ToUpper().StartsWith("DATA SOURCE")).Split('=').GetValue(1).ToString();
				string pfad = FileStr.LfwPfad(source);
				string file = Strop.GetUniqueID().ToString();
				return FileStr.PfadLang(pfad) + file + ".txt";
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Creates a file that is deleted on close, and reads its last-write time as the clock of
		/// the file system that holds it.
		/// </summary>
		private static DateTime? GetServerTime(string filename)
		{
			DateTime? result = null;
			
			// Create the file, or overwrite if the file exists.
			using (FileStream fs = File.Create(filename, 2, FileOptions.DeleteOnClose))
			{
				result = File.GetLastWriteTime(filename);
			}
			return result;
		}

		public UpdateDB(TimeSpan interval, List<string> ids, double timeOut, string mandant)
		{
			Mandant = mandant;
			Interval = interval;
			Ids = ids;
			TimeOut = timeOut;
		}


		/// <summary>
		/// CPU-freundliches warten zwischen 2 Abfragen
		/// </summary>
		public TimeSpan Interval { get; set; }
		/// <summary>
		/// Liste aller datasetids
		/// </summary>
		public List<string> Ids { get; set; }
		/// <summary>
		/// Timeout in Millisekunden, nach dem ein Datensatz als gelöst gilt
		/// </summary>
		public double TimeOut { get; set; }
		/// <summary>
		/// Mandant des Benutzers
		/// </summary>
		public string Mandant { get; set; }
		/// <summary>
		/// Die Systemzeit auf dem Server
		/// </summary>
		public static DateTime ServerTime
		{
			get
			{
				// The cast throws if the server returns no time.
				return (DateTime)QueryTools.GetServerTime();
			}
		}

		/// <summary>
		/// Update zeitstempel
		/// </summary>
		/// <param name="serverTime">Serverzeit</param>
		/// <param name="resultUpdateTimeStamp">Anzahl updates</param>
		/// <returns></returns>
		private int updateTimeStamp(DateTime serverTime, int resultUpdateTimeStamp)
		{
			string ids = getFieldIds(Ids);

			if (!string.IsNullOrEmpty(ids))
			{
				string sqlUpdateZeitstempelFuerRecords = string.Format(@"update {0} set zeitstempel = {1} where dataid in ( {2} )",
															Constants.LOCKING_TABLE,
															 QueryTools.GetSQLDateTimeStr(serverTime),
															 ids);
				// Without ids, the count passed in is returned unchanged.
				resultUpdateTimeStamp = QueryTools.ExecSQL(sqlUpdateZeitstempelFuerRecords);
			}

			return resultUpdateTimeStamp;
		}

		/// <summary>
		/// Updatebase-Methode, die als Thread läuft
		/// </summary>
		/// <param name="stateinfo">Status</param>
		public void StatusUpdate(Object stateinfo)
		{
			// Lock a private static object while we write to the console.
			// This ensures that the output for each thread is not interrupted 
			// until the current thread is finished with all output.
			lock (locker)
			{
				AutoResetEvent autoEvent = (AutoResetEvent)stateinfo;

				DateTime serverTime = ServerTime;

				Console.WriteLine("SignalTime vor zeitstempel-update: " + serverTime);

				int resultUpdateTimeStamp = 0;

				// Own locks are refreshed before expired ones are released, so this session's rows
				// are never older than the timeout at release time.
				resultUpdateTimeStamp = updateTimeStamp(serverTime, resultUpdateTimeStamp);

				int resultUnlocked = RemoveUnlockedUser.automatedUnlock(serverTime, TimeOut);

				Console.WriteLine("SignalTime Nach zeitstempel-update: " + serverTime);
				Console.WriteLine("resultUnlocked = " + resultUnlocked);

				// Signals the waiting event once each pass has finished.
				autoEvent.Set();
			}
		}
	}
}
