/*
 * Builds INSERT and UPDATE statement text from SqlField values stored by column name in the
 * inherited case-insensitive dictionary. A DataRow can seed the fields, and each field's
 * FieldValue is pasted in unchanged as the SQL value. InsertOrUpdate runs a count query to pick
 * the statement but, like the other methods, only returns the text.
 */
using System;
using System.Data;
using System.Linq;
using RalleTra.Utils;

namespace RalleTra.Utils.DB
{
	public class SqlHelper : GeneralizedStringDict<SqlField>
	{
		public SqlHelper() {
		}
		
		/// <summary>
		/// A DB null becomes an empty SqlField; string, int, double and DateTime columns get typed
		/// fields, and any other type is stored through ToString.
		/// </summary>
		public SqlHelper(DataRow dr) {
			foreach(DataColumn dc in dr.Table.Columns) {
				if (dr.IsNull(dc)) 
					this[dc.ColumnName] = new SqlField();
				else if (dc.DataType == typeof(String))
					this[dc.ColumnName] = new SqlField((String)dr[dc.ColumnName]);
				else if (dc.DataType == typeof(int))
					this[dc.ColumnName] = new SqlIntField((int)dr[dc.ColumnName]);
				else if (dc.DataType == typeof(double))
					this[dc.ColumnName] = new SqlFloatField((double)dr[dc.ColumnName]);
				else if (dc.DataType == typeof(DateTime))
					this[dc.ColumnName] = new SqlTimeField((DateTime)dr[dc.ColumnName]);
				else 
					this[dc.ColumnName] = new SqlField(dr[dc.ColumnName].ToString());
			}
		}

        public string Insert(string tablename) {
            string fieldliste = string.Empty;
            // Both loops walk the same unmodified key collection, so the n-th column pairs with
            // the n-th value.
            foreach (string fieldname in this.items.Keys) {
                if (fieldliste != string.Empty) fieldliste+=",";
                fieldliste+=fieldname;
            }
            string wertliste = string.Empty;
            foreach (string fieldname in this.items.Keys) {
                SqlField sf = this[fieldname];
                if (wertliste != string.Empty) wertliste+=",";
                // A key explicitly set to null is written as NULL.
                if (sf!=null) 
                	wertliste += sf.FieldValue;
                else
                	wertliste+= "NULL";
            }
            // With no fields, no statement is produced.
            if (fieldliste == string.Empty) return string.Empty;
            return "insert into "+tablename+" ("+fieldliste+") values ("+wertliste+")";
        }

        public string Update(string tablename, string condition) {
            string setliste = string.Empty;
            foreach (string fieldname in this.items.Keys) {
                SqlField sf = this[fieldname];
                if (setliste != string.Empty) setliste+=",";
                if (sf!=null) setliste+= fieldname+"="+sf.FieldValue;
                	else setliste+=fieldname+"= NULL";
            }
            // The condition is inserted as given, without quoting.
            return "update "+tablename+" set "+setliste+" where "+condition;
        }

        public string Update(string tablename, string keyfield, string key) {
            // For keyfield ID the condition becomes "(ID=" plus Strop.AQS of the key plus ")".
            return Update(tablename,"("+keyfield+"="+Strop.AQS(key)+")");
        }


        public string InsertOrUpdate(string tablename, string Condition) {
            // Any matching row, counted at build time, chooses the update.
            if (QueryTools.GetInt("select count(*) from "+tablename+" where "+Condition)>0)
                return Update(tablename, Condition);
            else
                return Insert(tablename);
        }

        public string InsertOrUpdate(string tablename, string keyfield, string key) {
            return InsertOrUpdate(tablename,"("+keyfield+"="+Strop.AQS(key)+")");
        }
	}
}
