using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalleTra.Utils;
namespace RalleTra.Utils.DB
{
	/// <summary>
	/// Sperrt die Sitzung eines Benutzers über einen recordlocking Eintrag und hält dessen Zeitstempel aktuell
	/// </summary>
	public class LockData
	{
		/// <summary>
		/// Built from the interval in milliseconds, cast to int in the constructor.
		/// </summary>
		private TimeSpan ThreadInterval;
		private Timer stateTimer;
		/// <summary>
		/// The dataID of this instance's own lock row.
		/// </summary>
		private string dataID;

		/// <summary>
		/// Der sperrende Mitarbeiter
		/// </summary>
		private string Mitarbeiter { get; set; }
		/// <summary>
		/// Mandant des Mitarbeiters
		/// </summary>
		private string Mandant { get; set; }
		/// <summary>
		/// Timeout nach dem der Datensatz als gelöst gilt
		/// </summary>
		private double TimeOut { get; set; }
		/// <summary>
		/// Aktualisierungsinterval des Zeitstempels
		/// </summary>
		private double Interval { get; set; }
		/// <summary>
		/// Entkoppelter SQLCommand, von dem bekannt ist, dass der ausgeführt werden muss wenn ein User 
		/// aus seiner Session entfehrnt wird.
		/// </summary>
		private string SQLCommandLoginuser { get; set; }

		public AutoResetEvent autoEvent { get; set; }
		private TimerCallback tcb { get; set; }

		public LockData(string mitarbeiter, double timeout, double interval, string mandant)
		{
			Mitarbeiter = mitarbeiter;
			Mandant = mandant;
			TimeOut = timeout;
			Interval = interval;
			// The interval is taken as milliseconds. Fractions are dropped by the int cast.
			ThreadInterval = new TimeSpan(0, 0, 0, 0, (int)interval);
		}
		/// <summary>
		/// Setzt den Interval des Threads für die Updatemethode und ruft diese periodisch betrachtet auf.
		/// </summary>
		/// <param name="timeSpan">Interval des Threads</param>
		private void threadingTimerStarten(TimeSpan timeSpan)
		{
			autoEvent = new AutoResetEvent(false);
			// The updater gets the shared static id list itself, so ids added by later logins are
			// refreshed by already running timers too.
			UpdateDB Updater = new UpdateDB(ThreadInterval, ids, TimeOut, Mandant);
			tcb = new TimerCallback(Updater.StatusUpdate);
			// A second login replaces the running timer of the first.
			if (stateTimer != null)
				stateTimer.Dispose();
			// The first refresh runs at once (due time 0) and then every interval.
			stateTimer = new Timer(tcb, autoEvent, 0, (int)ThreadInterval.TotalMilliseconds);
		}
		public void TimerStoped()
		{
			stateTimer.Dispose();
		}
		/// <summary>
		/// Legt beim Benutzerlogin den Eintrag in der Base an und startet die Aktualisierung
		/// </summary>
		public void UserLogin()
		{
			// The dataID, not the row id, is what the refresher and logout use to find this lock.
			dataID = Strop.GetUniqueID();
			ids.Add(dataID);
			SqlHelper sql1 = setRecordLockingItems(dataID);
			QueryTools.ExecSQL(sql1.Insert(Constants.LOCKING_TABLE));
			threadingTimerStarten(ThreadInterval);
		}
		/// <summary>
		/// Löscht beim Benutzerlogout den Eintrag aus der Base
		/// </summary>
		public void UserLogout()
		{
			if (stateTimer != null)
				TimerStoped();

			string sql = "";
			if (ids != null && ids.Remove(dataID))
			{
				// Only this instance's own id is deleted and taken out of the shared list.
				sql = string.Format("delete from recordlocking where dataID = {0}", Strop.AQS(dataID));
				QueryTools.ExecSQL(sql);
			}
		}
		/// <summary>
		/// Setzen der Recordlockingitems spezifisch für Usersession Locking
		/// </summary>
		/// <param name="dataID"></param>
		/// <returns></returns>
		private SqlHelper setRecordLockingItems(string dataID)
		{
			string rechnername = Environment.MachineName;
			DateTime ServerTime = UpdateDB.ServerTime;
			SqlHelper sql1 = new SqlHelper();
			// The row's own id is a second unique id, separate from dataId.
			sql1["id"] = new SqlField(Strop.GetUniqueID());
			sql1["dataId"] = new SqlField(dataID);
			sql1["tabellename"] = new SqlField();
			sql1["mitarbeiter"] = new SqlField(Mitarbeiter);
			sql1["zeitstempel"] = new SqlTimeField(ServerTime);
			sql1["beginn"] = new SqlTimeField(ServerTime);
			// unlocked stays empty so that automatedUnlock can later release the row once its
			// timestamp ages.
			sql1["unlocked"] = new SqlField();
			sql1["unlockedtype"] = new SqlField(Mitarbeiter);
			// The stationname= and mandant= tokens are parsed back by automatedUnlock. Their
			// spelling and the spaces around them must stay as they are.
			SQLCommandLoginuser = string.Format("update {0} set anzahlanmeldungen = anzahlanmeldungen-1 where userid = {1} and stationname={2} and mandant={3}",
												Constants.LOGINUSER_TABLE, Strop.AQS(Mitarbeiter), Strop.AQS(rechnername), Strop.AQS(Mandant));
			sql1["sqlcommand"] = new SqlField(SQLCommandLoginuser);
			return sql1;
		}
		/// <summary>
		/// Liste der Ids für den momentan aktuell sich in der Anwendung befindenden
		/// eingeloggten User.
		/// </summary>
		private static List<string> ids = new List<string>();

	}
}
