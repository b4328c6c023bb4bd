using System;
using System.Linq;
using System.Text;
using RalleTra.Utils;
using System.Data;
namespace RalleTra.Utils.DB
{
	/// <summary>
	/// Exportklasse zum entfernen von timedout datengesperrten datensätzen in der Datenbank
	/// </summary>
	public static class RemoveUnlockedUser
	{
		/// <summary>
		/// Computer Name auf dem die Anwendung läuft
		/// </summary>
		private static string rechnername => Environment.MachineName;
		/// <summary>
		/// Löscht alle nicht zu der aktuellen Station gehörende gelockte Datensätze
		/// </summary>
		/// <param name="serverTime">Systemzeit auf dem Server</param>
		/// <param name="timeout">Interval der automatischen Freigabe</param>
		/// <returns>Anzahl der gelöschten Datensätze</returns>
		public static int automatedUnlock(DateTime serverTime, double timeout)
		{
			// Returns only the number of rows marked as released here; the loginuser corrections
			// below are not counted.
			int res = 0;
			// Marks every still-open lock whose last refresh is older than serverTime minus
			// timeout milliseconds. For example, serverTime 12:00:00 and timeout 30000 release
			// rows stamped before 11:59:30. The released time is serverTime, and type 'A' marks
			// the release as automatic.
			string sqlUpdate = string.Format(@"update {0} set unlocked = {1}, unlockedtype = 'A' where zeitstempel < {2} and unlocked is null",
																			 Constants.LOCKING_TABLE,
																			 QueryTools.GetSQLDateTimeStr(serverTime),
																			 QueryTools.GetSQLDateTimeStr(serverTime.AddMilliseconds(-timeout)));
			// This must run before the select below, so locks released just now are processed in
			// the same pass.
			res = QueryTools.ExecSQL(sqlUpdate);
			/*
				erst sehen, ob sqlcommands vorhanden sind => nach station rausholen => wenn station = aktuelle station => nichts (aktueller user => wird von dieser mehode vorher behandelt)
				sonst => nachschauen, wie häufig der user gelockt ist ( in der loginuser tabelle) => wenn einmalig => löschen, bei mehr probieren if() ausführen
				sqlcommand mit nicht aktueller station -> löschen bzw if-check im loginuser
			*/
			DataTable dtDaten = QueryTools.GetDataTable("Select * from recordlocking where unlockedtype = 'A' and sqlcommand <> ''");
			// Each row is deleted at the end of the loop, so a lock corrects the login count only
			// once, even across later timer runs.
			foreach (DataRow row in dtDaten.Rows)
			{
				string userid = QueryTools.GetFromDataRow<string>(row, "mitarbeiter", "");
				string sqlKommand = QueryTools.GetFromDataRow<string>(row, "sqlcommand", "");
				string id = QueryTools.GetFromDataRow<string>(row, "id", "");
				// Station and client are read back from the stored update command, because the
				// recordlocking row holds them in no other column.
				string stationname = getStringFromRecordlockingSQLKommand("stationname", sqlKommand);
				string mandant = getStringFromRecordlockingSQLKommand("mandant", sqlKommand);
				// With a station or client missing, the count and the correction both cover every
				// station of the user except this machine.
				int anz = GetAnzahlAnmeldungen(userid, mandant, stationname);
				if (anz > 1)//falls ein sqlcommand vorliegt => anzahlanmeldungenupdate-sql, muss das nicht noch einmal gemacht werden...anzahlanmeldungen -1
				{
					DecrementLoginUser(userid, mandant, stationname);
				}
				else
				{
					DeleteLoginUserEintrag(userid, mandant, stationname);
				}
				// The lock row is removed after the loginuser correction, so it is not picked up
				// again by the next select.
				DeleteRecodlockingEintrag(id);
			}
			return res;
		}
		/// <summary>
		/// Lowers the login count by one. Without a station name, every row of the user except
		/// those of this machine is lowered.
		/// </summary>
		private static int DecrementLoginUser(string userid, string mandant, string stationname)
		{
			string sql = @"update loginuser set anzahlanmeldungen = anzahlanmeldungen-1 where userid = " + Strop.AQS(userid);
			if (!string.IsNullOrEmpty(mandant))
				sql += " and mandant=" + Strop.AQS(mandant);
			if (!string.IsNullOrEmpty(stationname))
				sql += " and stationname=" + Strop.AQS(stationname);
			else
				sql += " AND stationname <> " + Strop.AQS(rechnername);
			return QueryTools.ExecSQL(sql);
		}
		/// <summary>
		/// Finds the first space-separated token that starts with column, such as
		/// stationname='PC1'. Splitting it on '=' and quote gives "stationname", "", "PC1", "", and
		/// index 2 is the value. Returns "" if no token matches or the token has fewer than three
		/// parts. A value that contains a space is cut at the space.
		/// </summary>
		private static string getStringFromRecordlockingSQLKommand(string column, string sqlKommand)
		{
			string erg = "";
			string[] x = sqlKommand.Split(' ');
			foreach (string value in x)
			{
				if (value.StartsWith(column))
				{
					if (value.Split('=', '\'').Count() >= 3)
						erg = value.Split('=', '\'')[2];
					return erg;
				}
			}
			return erg;
		}
		/// <summary>
		/// Rückgabe der aktuellen Anzahl der getätigten Mutiuser-Anmeldungen zur Station wie auch Mandant.
		/// </summary>
		/// <param name="userid">Der angemeldete Benutzer</param>
		/// <param name="mandant">Der zu Überprüfende Mandant</param>
		/// <param name="stationname">Die zu Überprüfende Station</param>
		/// <returns>Anzahl der getätigten Mutiuser-Anmeldungen über Mandant/Station</returns>
		public static int GetAnzahlAnmeldungen(string userid, string mandant, string stationname)
		{
			// Station and client are both needed for an exact match. Otherwise the query matches
			// the user on any other station, and GetInt gets whichever row comes back.
			if (!string.IsNullOrEmpty(mandant) && !string.IsNullOrEmpty(stationname))
				return QueryTools.GetInt(@"SELECT anzahlanmeldungen FROM loginuser WHERE userid = " + Strop.AQS(userid) + " AND stationname=" + Strop.AQS(stationname) + " AND mandant=" + Strop.AQS(mandant));
			else
				return QueryTools.GetInt(@"SELECT anzahlanmeldungen FROM loginuser WHERE userid = " + Strop.AQS(userid) + " AND stationname <> " + Strop.AQS(rechnername));
		}
		/// <summary>
		/// Rückgabe der aktuellen Anzahl der getätigten Mutiuser-Anmeldungen zur Station wie auch Mandant.
		/// </summary>
		/// <param name="id">Die id des loginuser Eintrags</param>
		/// <returns>Anzahl der getätigten Mutiuser-Anmeldungen über Mandant/Station</returns>
		public static int GetAnzahlAnmeldungen(string id)
		{
			return QueryTools.GetInt(@"SELECT anzahlanmeldungen FROM loginuser WHERE id = " + Strop.AQS(id));
		}
		/// <summary>
		/// Löschen des Eintrags in der loginuser Datenbanktabelle zu einem gegebenen Userid/Station/Mandant-Tupel
		/// </summary>
		/// <param name="userid">Der angemeldete Benutzer</param>
		/// <param name="mandant">Der zu löschende Mandant</param>
		/// <param name="stationname">Die zu löschende Station</param>
		/// <returns>true - wenn Erfolgreich, sonst false</returns>
		public static bool DeleteLoginUserEintrag(string userid, string mandant, string stationname)
		{
			// Same rule as the count: the exact row only when station and client are both given,
			// else every row of the user away from this machine.
			if (!string.IsNullOrEmpty(mandant) && !string.IsNullOrEmpty(stationname))
				return QueryTools.ExecSQL(@"DELETE FROM loginuser WHERE userid = " + Strop.AQS(userid) + " AND stationname=" + Strop.AQS(stationname) + " AND mandant=" + Strop.AQS(mandant)) > 0;
			else
				return QueryTools.ExecSQL(@"DELETE FROM loginuser WHERE userid = " + Strop.AQS(userid) + " AND stationname <> " + Strop.AQS(rechnername)) > 0;
		}
		/// <summary>
		/// Löschen des Eintrags in der loginuser Datenbanktabelle per ID
		/// </summary>
		/// <param name="id">Die zu löschende ID</param>
		/// <returns>true - wenn Erfolgreich, sonst false</returns>
		public static bool DeleteLoginUserEintrag(string id)
		{
			return QueryTools.ExecSQL(@"DELETE FROM loginuser WHERE id = " + Strop.AQS(id)) > 0;
		}
		/// <summary>
		/// Löschen des recordlocking Eintrags per ID
		/// </summary>
		/// <param name="id">ID des zu löschenden recordlockin eintrags</param>
		/// <returns>true - bei erfolg, false - bei fehler</returns>
		public static bool DeleteRecodlockingEintrag(string id)
		{
			return QueryTools.ExecSQL(@"delete from recordlocking where id=" + Strop.AQS(id)) > 0;
		}
		/// <summary>
		/// Rückgabe der id des loginuser Eintrags zu einem bestimmten Users
		/// </summary>
		/// <param name="userid">Der angemeldete Benutzer</param>
		/// <param name="mandant">Der zu Überprüfende Mandant</param>
		/// <param name="stationname">Die zu Überprüfende Station</param>
		/// <returns>Die id des loginuser Eintrags, bei Fehler ""</returns>
		public static string GetIDFromLoginUser(string userid, string mandant, string stationname)
		{
			// Any failure of the query is turned into "", so callers cannot tell an error from a
			// missing row.
			try
			{
				return QueryTools.GetString(@"select id from loginuser where userid = " + Strop.AQS(userid) + " and stationname = " + Strop.AQS(stationname) + " and mandant=" + Strop.AQS(mandant));
			}
			catch (System.Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// Rückgabe der id des loginuser Eintrags zu einem bestimmten Users
		/// </summary>
		/// <param name="userid">Der angemeldete Benutzer</param>
		/// <param name="mandant">Der zu Überprüfende Mandant</param>
		/// <param name="stationname">Die zu Überprüfende Station</param>
		/// <param name="lizenz">Ob ware ausgeteilt wurde</param>
		/// <returns>Die id des loginuser Eintrags, bei Fehler ""</returns>
		public static string GetIDFromLoginUser(string userid, string mandant, string stationname, int lizenz)
		{
			try
			{
				return QueryTools.GetString(@"select id from loginuser where userid = " + Strop.AQS(userid) + " and stationname = " + Strop.AQS(stationname) + " and mandant=" + Strop.AQS(mandant) + " and lizenz = " + lizenz);
			}
			catch (System.Exception)
			{
				return "";
			}
		}
		/// <summary>
		/// Update des Eintrags in der loginuser Datenbanktabelle zu einem gegebenen Userid/Station/Mandant-Tupel
		/// </summary>
		/// <param name="userid">Der angemeldete User</param>
		/// <param name="mandant">Der zu aktualisierende Mandant</param>
		/// <param name="stationname">Die zu aktualisierende Station</param>
		/// <param name="addieren">true - "anzahlanmeldungen" wird um eins erhöht, false - "anzahlanmeldungen" um eins verringert</param>
		/// <returns>true - bei erfolg, false - bei fehler</returns>
		public static bool UpdateLoginUser(string userid, string mandant, string stationname, bool addieren)
		{
			if (addieren)
				return QueryTools.ExecSQL(@"update loginuser set anzahlanmeldungen=anzahlanmeldungen+1 where userid=" + Strop.AQS(userid) + " and stationname = " + Strop.AQS(stationname) + " and mandant=" + Strop.AQS(mandant)) > 0;
			else
				return QueryTools.ExecSQL(@"update loginuser set anzahlanmeldungen=anzahlanmeldungen-1 where userid=" + Strop.AQS(userid) + " and stationname = " + Strop.AQS(stationname) + " and mandant=" + Strop.AQS(mandant)) > 0;
		}
		/// <summary>
		/// Update des Eintrags in der loginuser Datenbanktabelle per ID
		/// </summary>
		/// <param name="id">Die id des loginuser Eintrags</param>
		/// <param name="addieren">true - "anzahlanmeldungen" wird um eins erhöht, false - "anzahlanmeldungen" um eins verringert</param>
		/// <returns>true - bei erfolg, false - bei fehler</returns>
		public static bool UpdateLoginUser(string id, bool addieren)
		{
			if (addieren)
				return QueryTools.ExecSQL(@"update loginuser set anzahlanmeldungen=anzahlanmeldungen+1 where ID=" + Strop.AQS(id)) > 0;
			else
				return QueryTools.ExecSQL(@"update loginuser set anzahlanmeldungen=anzahlanmeldungen-1 where ID=" + Strop.AQS(id)) > 0;
		}
		/// <summary>
		/// Update des Eintrags in der loginuser Datenbanktabelle per ID
		/// </summary>
		/// <param name="id">Die id des loginuser Eintrags</param>
		/// <param name="addieren">true - "anzahlanmeldungen" wird um eins erhöht, false - "anzahlanmeldungen" um eins verringert</param>
		/// <param name="lizenz">ob schon ausgeteilt</param>
		/// <returns>true - bei erfolg, false - bei fehler</returns>
		public static bool UpdateLoginUser(string id, bool addieren, int lizenz)
		{
			if (addieren)
				return QueryTools.ExecSQL(@"update loginuser set anzahlanmeldungen=anzahlanmeldungen+1, lizenz=" + lizenz + " where ID=" + Strop.AQS(id)) > 0;
			else
				return QueryTools.ExecSQL(@"update loginuser set anzahlanmeldungen=anzahlanmeldungen-1, lizenz=" + lizenz + " where ID=" + Strop.AQS(id)) > 0;
		}

		/// <summary>
		/// Deletes rows whose id sorts, as a string, before the first 8 characters of a freshly
		/// made unique id. Returns true if either table lost at least one row.
		/// </summary>
		public static bool DeleteOldPosts()
		{
			// Only the prefix of the new id is kept as the cut-off value.
			string datum = Strop.GetUniqueID().Substring(0, 8);
			int resultLoginUser = QueryTools.ExecSQL(string.Format("DELETE FROM {0} WHERE id < {1}", Constants.LOGINUSER_TABLE, Strop.AQS(datum)));
			int resultRecordLocking = QueryTools.ExecSQL(string.Format("DELETE FROM {0} WHERE id < {1}", Constants.LOCKING_TABLE, Strop.AQS(datum)));
			if (resultLoginUser > 0 || resultRecordLocking > 0)
				return true;
			return false;
		}
	}
}
