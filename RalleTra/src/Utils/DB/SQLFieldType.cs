/*
 * Maps a column's type between three spellings (provider names such as DBTYPE_WVARCHAR, .NET type
 * names, and SQL column declarations) and turns string values into SQL literal text for that type.
 * An SQLFieldType is set up first, through either SetFieldType overload or the properties.
 * FieldLen must also be set before varchar declarations or values are produced, since both read
 * it. SQLFieldTypes keeps such definitions by upper-cased field name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RalleTra.Utils.DB {
	
	/// <summary>
	/// Dieses Modul liefert Konvertierungsfunktionen für das Feldtyp fuer Progress-OpenEdge zu ODBC 
	/// Bei einigen Providers darf die Datenlaenge nicht mit angegeben werden (...char(100))
	/// ebendo entfällt dann bei den meisten daten
	/// </summary>
	public class SQLFieldType {
		
		public SQLFieldType() {
		}
		
		public enum FIELDTYPES {
            FT_VARCHAR = 0,
            FT_INT = 1,
            FT_FLOAT = 2,
            FT_TEXT = 3,
            FT_DATETIME = 4,
            FT_TIME=5,
            /// <summary>
            /// FT_BIT has no explicit value, so it takes 6, one past FT_TIME.
            /// </summary>
            FT_BIT
        }
		
		/// <summary>
		/// A new instance starts as FT_VARCHAR, the enum's zero value.
		/// </summary>
		private FIELDTYPES fieldType;
        public FIELDTYPES FieldType {
            get { return fieldType; }
            set { fieldType = value; }
        }

        /// <summary>
        /// Defaults to 0, so a varchar value is cut to empty text until a length is set.
        /// </summary>
        private int fieldLen;
        public int FieldLen {
            get { return fieldLen; }
            set { fieldLen = value; }
        }

        /// <summary>
        /// Matching is case-insensitive through ToUpper; an unknown name leaves FieldType
        /// unchanged, and FT_TIME is never chosen here.
        /// </summary>
        public void SetFieldType(string ft) {
            if (ft.ToUpper().Equals("DBTYPE_WVARCHAR")) FieldType = FIELDTYPES.FT_VARCHAR; else
                if (ft.ToUpper().Equals("DBTYPE_DATE")) FieldType = FIELDTYPES.FT_DATETIME; else
                    if (ft.ToUpper().Equals("DBTYPE_R8")) FieldType = FIELDTYPES.FT_FLOAT; else
                        if (ft.ToUpper().Equals("DBTYPE_INT")) FieldType = FIELDTYPES.FT_INT; else
                            if (ft.ToUpper().Equals("DBTYPE_TEXT")) FieldType = FIELDTYPES.FT_TEXT; else
                                if (ft.ToUpper().Equals("DBTYPE_BIT")) FieldType = FIELDTYPES.FT_BIT;		
		}
		
		/// <summary>
		/// Compares the object's ToString text, so typeof(long) gives "System.Int64" and maps to
		/// FT_INT; unlisted types stay FT_VARCHAR.
		/// </summary>
		public void SetFieldType(object fschema) {
			// default is string
			FieldType=FIELDTYPES.FT_VARCHAR;
			string FieldTypeDotNet = fschema.ToString();

            if (FieldTypeDotNet.Equals("System.String")) FieldType=FIELDTYPES.FT_VARCHAR; else
                if (FieldTypeDotNet.Equals("System.DateTime")) FieldType = FIELDTYPES.FT_DATETIME; else
                    if (FieldTypeDotNet.Equals("System.Double")) FieldType = FIELDTYPES.FT_FLOAT; else
                        if ((FieldTypeDotNet.Equals("System.Int16")) || (FieldTypeDotNet.Equals("System.Int32")) || (FieldTypeDotNet.Equals("System.Int64"))) FieldType = FIELDTYPES.FT_INT; else
                            if (FieldTypeDotNet.Equals("System.Boolean")) FieldType = FIELDTYPES.FT_BIT;
        }
		
		/// <summary>
		/// The argument is ignored; FT_TIME has no provider name and falls through to
		/// DBTYPE_WVARCHAR.
		/// </summary>
		public string GetFieldType(string ft) {
			if (FieldType==FIELDTYPES.FT_VARCHAR) return "DBTYPE_WVARCHAR";
			if (FieldType==FIELDTYPES.FT_DATETIME) return "DBTYPE_DATE";
            if (FieldType == FIELDTYPES.FT_FLOAT) return "DBTYPE_R8";
            if (FieldType == FIELDTYPES.FT_INT) return "DBTYPE_INT";
            if (FieldType == FIELDTYPES.FT_TEXT) return "DBTYPE_TEXT";
            if (FieldType == FIELDTYPES.FT_BIT) return "DBTYPE_BIT";
			return "DBTYPE_WVARCHAR";
		}
		
		public string GetSQLFieldType(string ft) {
			// With FieldLen 40 this yields "varchar(40)".
			if (FieldType==FIELDTYPES.FT_VARCHAR) return "varchar("+FieldLen.ToString()+")";
			if (FieldType==FIELDTYPES.FT_DATETIME) return "datetime";
			if (FieldType==FIELDTYPES.FT_TIME) return "datetime";
			if (FieldType==FIELDTYPES.FT_FLOAT) return "float";
			if (FieldType==FIELDTYPES.FT_INT) return "int";
			if (FieldType==FIELDTYPES.FT_TEXT) return "text";
			// Bits are declared as int columns.
			if (FieldType==FIELDTYPES.FT_BIT) return "int";
			return "varchar(10)";
		}
		
		/// <summary>
		/// A null value gives NULL for every type; an empty string gives NULL only for float, int
		/// and bit.
		/// </summary>
		public string ToSQL(string ft) {
            if (ft == null)
                return "NULL";
            else if (FieldType == FIELDTYPES.FT_VARCHAR) {
                // With FieldLen 5, "Hallo Welt" is cut to "Hallo" before Strop.AQS.
                if (ft.Length <= FieldLen) return Strop.AQS(ft);
                else return Strop.AQS(ft.Substring(0, FieldLen));
            } else if (FieldType == FIELDTYPES.FT_DATETIME) {
                // A time part selects the date-time form, otherwise the date-only form.
                if (!dateContainsTime(ft))
                    return QueryTools.GetSQLDateStr(ft);
                else
                    return QueryTools.GetSQLDateTimeStr(ft);
            } else if (FieldType == FIELDTYPES.FT_TIME) {
                return QueryTools.GetSQLDateTimeStr(ft);
            } else if (FieldType == FIELDTYPES.FT_FLOAT) {
                if (ft.Equals(""))
                    return "NULL";
                // Converts German notation to invariant form: "1.234,5" becomes "1234.5".
                string fval = ft.Replace(".", "").Replace(",", ".");
                double d;
                // NaN and infinity are rejected even when they parse; the converted text, not the
                // parsed double, is returned.
                if (!double.TryParse(fval, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || double.IsNaN(d) || double.IsInfinity(d))
                    throw new KCDbException("Ungültiger Gleitkommawert: " + ft);
                return fval;
            } else if (FieldType == FIELDTYPES.FT_INT) {
                if (ft.Equals(""))
                    return "NULL";
                // The value is returned unchanged once it parses as an integer.
                if (!isIntegerLiteral(ft))
                    throw new KCDbException("Ungültiger Ganzzahlwert: " + ft);
                return ft;
            } else if (FieldType == FIELDTYPES.FT_BIT) {
                if (ft.Equals(""))
                    return "NULL";
                bool b;
                // Accepts an integer or a bool.TryParse value such as "true", and returns the text
                // as given.
                if (!isIntegerLiteral(ft) && !bool.TryParse(ft, out b))
                    throw new KCDbException("Ungültiger Bitwert: " + ft);
                return ft;
            } else if (FieldType == FIELDTYPES.FT_TEXT)
                return Strop.AQS(ft);
            // Reached only for a FieldType outside the enum's named values.
            return "";
        }
		
		/// <summary>
		/// Parsing as decimal accepts integers beyond the range of long, such as 20-digit numbers.
		/// </summary>
		private static bool isIntegerLiteral(string value) {
			decimal n;
			return decimal.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n);
		}
		
		/// <summary>
		/// Only a space after the first character counts; the text after the first space must be at
		/// least three characters, so "01.02.2020 8:00" counts as having a time.
		/// </summary>
		private bool dateContainsTime(string datum) {
			if (String.IsNullOrEmpty(datum)) return false;
			string tpart="";
			if (datum.IndexOf(' ')>0) {
	            tpart=datum.Split(new char[] {' '})[1];
	            datum=datum.Split(new char[] {' '})[0];
				return tpart.Length>="0:0".Length;// wegen 8:00:0 oder 18:23
			}
			return false;
		}
		
	} // class
    
    /// <summary>
    /// Lookups by field name ignore case because every key is upper-cased on both get and set.
    /// </summary>
    public class SQLFieldTypes {
        private Dictionary<string, SQLFieldType> types = null;
    
	    public SQLFieldTypes() {
	        types = new Dictionary<string, SQLFieldType>();
	    }
	
	    public SQLFieldType this[string k] {
	        get { 
	            string k2 = k.ToUpper();
	            SQLFieldType ret = null;
	            // A missing name gives null rather than throwing.
	            if (!types.TryGetValue(k2, out ret)) ret = null;
	            return ret;
	        }
	        set { 
	            string k2 = k.ToUpper();
	            types[k2]=value;
	        }
	
	    }
		public bool HasDefinitions() {
			return (types.Count()>0);
		}
		/// <summary>
		/// Returns a copy holding the upper-cased keys.
		/// </summary>
		public List<string> Keys() {
			return new List<string>(types.Keys);
		}	
    } // class  
} // namespace
