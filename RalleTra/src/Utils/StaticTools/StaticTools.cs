/*
 * Static helpers for copying matching properties between objects and for scanning DataTable
 * columns. MoveCorresponding copies values by property name. GetLastEntry finds the latest dated
 * row, optionally limited to a key date through a DataTable.Select filter built by
 * DateTimeSelectFormat. GetColumnSum adds up a column read as decimals.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Data;
using System.ComponentModel;

namespace RalleTra.Utils.StaticTools
{
    public static class StaticTools
    {
        //! <summary>
        /// Eine Objektinstanz überschreibt die Werte einer anderen Objektinstanz mit bekannten Werten !
        /// </summary>
        public static int MoveCorresponding(this object source, object dataItem)
        {
            // Returns the number of properties written, or -1 once any read or write has thrown;
            // copying goes on after a failure.
            int numMovedFields = 0;
            PropertyDescriptorCollection sourcePropertyDescriptorCollection = TypeDescriptor.GetProperties(source);
            PropertyDescriptorCollection dataItemPropertyDescriptorCollection = TypeDescriptor.GetProperties(dataItem);
            bool blnSkipIDFields = false;

            foreach (PropertyDescriptor propertyDescriptor in sourcePropertyDescriptorCollection)
            {
                if (blnSkipIDFields && String.Compare(propertyDescriptor.Name, "Id", true) == 0) { continue; }
                // Target properties are found by name ignoring case, and are used only when
                // writable and of exactly the same type.
                PropertyDescriptor pDescriptor = dataItemPropertyDescriptorCollection.Find(propertyDescriptor.Name, true);
                if (pDescriptor != null)
                {
                    if (pDescriptor.IsReadOnly) { continue; }
                    if (pDescriptor.PropertyType != propertyDescriptor.PropertyType) { continue; }
                    try
                    {
                        // The values are compared as objects with !=, a reference comparison, so
                        // two equal boxed ints still count as different and are copied and
                        // counted.
                        if (propertyDescriptor.GetValue(source) != pDescriptor.GetValue(dataItem))
                        {
                            pDescriptor.SetValue(dataItem, propertyDescriptor.GetValue(source));
                            // once a property has failed, the result stays -1
                            if (numMovedFields >= 0)
                                numMovedFields++;
                        }
                    }
                    catch
                    {
                        numMovedFields = -1;
                    }
                }
            }
            return numMovedFields;
        }
        //! <summary>
        /// Die letzte Zeile einer DataTable mit der jüngsten Datum-Zeit um einen Stichtag herum
        /// </summary> 
        public static DataRow GetLastEntry(DataTable sSource, string sDateTimeHeader, DateTime? sStichtag = null)
        {
            if (sSource == null) return null;
            if (!sSource.Columns.Contains(sDateTimeHeader)) return null;
            if (sSource.Rows.Count == 0) return null;
            DataTable mySource;
            DateTime colStichtag;
            if (sStichtag != null)
            {
                colStichtag = sStichtag == null ? DateTime.Now : sStichtag.Value;
                // The filter compares against a date with no time part: for a key date of 4 August
                // 2013 at 15:00 it reads Col <= #08/04/13#, so rows later than midnight that day
                // are left out.
                if (sSource.Select(sDateTimeHeader + " <= " + DateTimeSelectFormat(colStichtag)).Count() == 0) return null;
                // CopyToDataTable makes a new table, so with a key date the returned row belongs
                // to that copy, not to sSource.
                mySource = sSource.Select(sDateTimeHeader + " <= " + DateTimeSelectFormat(colStichtag)).CopyToDataTable();
            }
            else
            {
                mySource = sSource;
            }

            DataRow res = null;
            DateTime DT = DateTime.MinValue;
            foreach (DataRow r in mySource.Rows)
            {
                DateTime ValDT;
                try
                {
                    // Values are parsed from their text under the current culture, and rows that
                    // don't parse are skipped.
                    ValDT = DateTime.Parse(r[sDateTimeHeader].ToString());
                }
                catch
                {
                    continue;
                }
                // Only a strictly later value replaces the pick, so among equal latest dates the
                // first row wins.
                if (res == null || ValDT > DT)
                {
                    res = r;
                    DT = ValDT;
                }
            }
            return res;
        }
        public static decimal GetColumnSum(DataTable sTable, string sColumn)
        {
            decimal res = 0;
            if (sTable == null) return res;
            if (!sTable.Columns.Contains(sColumn)) return res;
            if (sTable.Rows.Count == 0) return res;
            decimal rowVal = 0;
            foreach (DataRow r in sTable.Rows)
            {
                rowVal = 0;
                // TryParse sets rowVal to 0 on failure, so empty, DBNull or non-numeric cells add
                // nothing; with '.' as the decimal point, cells 1.5, abc and 2 sum to 3.5.
                decimal.TryParse(r[sColumn].ToString(), out rowVal);
                res += rowVal;
            }
            return res;
        }
        //!<summary>
        //> Gibt den Datums-Time-Stamp generell in der Form "#08/04/13#" (ohne Uhrzeit) wieder
        //!</summary>
        public static string DateTimeSelectFormat(DateTime d)
        {
            // Builds month/day/two-digit year with literal slashes and drops the time; 4 August
            // 2013 gives #08/04/13#.
            String res = "#";
            res += String.Format("{0:MM}", d) + "/";
            res += String.Format("{0:dd}", d) + "/";
            res += String.Format("{0:yy}", d) + "#";
            return res;
        }
    }
}
