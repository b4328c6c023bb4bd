/*
 * Reads a semicolon-separated text file into memory. The first record becomes the column names in
 * Felder, and each later record becomes a list of cell strings in Zeilen. GetField and AsDataTable
 * then look cells up by column name. Read runs readFile, which hands each line to parseLine, and
 * parseLine pulls further lines from the same reader while a quoted value spans a line break. The
 * encoding is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using System.Text;

namespace RalleTra.Utils
{
    public class CSVReader
    {
        /// <summary>
        /// Maps FORMAT_DOS to code page 437; FORMAT_WINDOWS and any other number give
        /// Encoding.Default.
        /// </summary>
        public static Encoding GetEncoder(int format)
        {
            Encoding fileEncoder;
            switch (format)
            {
                case FORMAT_WINDOWS: fileEncoder = Encoding.Default; break;
                case FORMAT_DOS: fileEncoder = Encoding.GetEncoding(437); break;
                default: fileEncoder = Encoding.Default; break;
            }
            return fileEncoder;
        }

        public const int FORMAT_WINDOWS = 1;
        public const int FORMAT_DOS = 2;

        public String Filename { get; set; }
        /// <summary>
        /// Header names in file order; a column's index here is its cell index in every row of
        /// Zeilen.
        /// </summary>
        public List<String> Felder;
        public List<List<string>> Zeilen;
        private Encoding fileEncoder;
        /// <summary>
        /// Called with each line read through StreamReadLine; its bool result is ignored.
        /// </summary>
        public Func<string, bool> ActionCB = null;
              
        public CSVReader (String filename, Encoding encoder) { init(filename, encoder); }
        public CSVReader(String filename) { init(filename, Encoding.Default); }

        private void init(String filename, Encoding encoder)
        {
            Filename = filename;
            Felder = new List<string>();
            Zeilen = new List<List<string>>();
            fileEncoder = encoder;
        }

        /// <summary>
        /// Splits one record into cells with a state machine: quote means a cell is open, wrap
        /// means that cell began with a double quote. In a wrapped cell ';' is text and a doubled
        /// quote gives one quote. A lone quote closes the cell and also drops the next character,
        /// taken as the separator. Example: "x;""y""";z gives the cells x;"y" and z.
        /// </summary>
        private List<String> parseLine(String csvLine, StreamReader sr) {
            bool quote = false;
            bool wrap = false;
            String value = "";
            List<String> liste = new List<string>();

            // The second condition keeps a wrapped cell open past the end of the line, so the next
            // line is read and joined to it.
            while (csvLine.Length > 0 || (quote && wrap && csvLine.Length == 0)) {
                if (quote && wrap && csvLine.Length == 0) {
                    // Continuation lines also go through StreamReadLine and so reach ActionCB; at
                    // end of file the open cell is dropped and only finished cells are returned.
                    csvLine = StreamReadLine(sr);
                    // eof
                    if (csvLine == null) return liste;
                    // value in quote has NewLine inside ?
                    // tcsv.pas: in Feldwert ist Chr(10)
                    csvLine = "\n" + csvLine;
                }
                if (!quote) {
                    if (csvLine.Substring(0, 1) == "\"") {
                        quote = true;
                        wrap = true;
                        csvLine = csvLine.Substring(1);

                    }
                    else
                    {
                        // A separator outside any cell is an empty cell, so a;;b gives a, empty,
                        // b, while a; gives only a.
                        if (csvLine.Substring(0, 1) == ";") {
                            liste.Add("");
                            csvLine = csvLine.Substring(1);

                        }
                        else
                        {
                            // Any other first character opens an unquoted cell, which runs to the
                            // next ';' and keeps quote characters as text.
                            quote = true;
                            wrap = false;
                            value = value + csvLine.Substring(0, 1);
                            csvLine = csvLine.Substring(1);
                        }
                    }
                }
                else
                {
                    // A quote ends or doubles only inside a quoted field; in an unquoted one it is text.
                    if (wrap && csvLine.Substring(0, 1) == "\"") {
                        if (csvLine.Length >= 2 && csvLine.Substring(1, 1) == "\"") {
                            value = value + "\"";
                            csvLine = csvLine.Substring(2);
                        }
                        else
                        {
                            quote = false;
                            liste.Add(value);
                            value = "";
                            if (csvLine.Length < 2) csvLine = "";
                            else csvLine = csvLine.Substring(2);
                        }
                    }
                    else
                    {
                        if (csvLine.Substring(0, 1) == ";") {
                            if (wrap) {
                                value += ";";
                                csvLine = csvLine.Substring(1);
                            }
                            else {
                                quote = false;
                                liste.Add(value);
                                value = "";
                                csvLine = csvLine.Substring(1);
                            }
                        }
                        else {
                            value += csvLine.Substring(0, 1);
                            csvLine = csvLine.Substring(1);
                        }
                    }
                }
            }
            // A cell still open when the line runs out becomes the last cell.
            if (quote)
                liste.Add(value);
            return liste;
        }
        
        /// <summary>
        /// Clears both lists first, so a second Read replaces earlier content; any exception makes
        /// it return false and may leave the lists partly filled.
        /// </summary>
        private bool readFile() {
            Zeilen.Clear();
            Felder.Clear();
            bool res = true;
            try {
                using (StreamReader sr = new StreamReader(Filename, fileEncoder))
                {
                    // The header line is read directly, so ActionCB does not see it.
                    String line = sr.ReadLine();
                    List<String> header = parseLine(line, sr);
                    foreach (string h in header) Felder.Add(h);
                    while ((line = StreamReadLine(sr)) != null) {
                        Zeilen.Add(parseLine(line, sr));
                    }
                }
            }
            catch { 
                res = false;
            }
            return res;
        }
        //! <summary>
        //! GetField
        //! </summary>
        public String GetField(String feld, List<String> zeile) {
            // Returns null when no header matches or the row has too few cells for that column.
            var index = Felder.FindIndex(x => Strop.Same(x, feld));
            if (zeile.Count > index && index >= 0) {
                return zeile[index];
            }
            else return null;
        }

        public bool Read() {
            if (readFile()) {
                return true;
            }
            else return false;
        }

        //================================= TO DATA TABLE 

        public DataTable AsDataTable()
        {
            // Builds a detached table with one string column per header name.
            DataTable dt = new DataTable();
            foreach (var col in Felder)
            {
                dt.Columns.Add(col, typeof(string));
            }

            foreach (var line in Zeilen)
            {
                var dr = dt.NewRow();
                for (int i = 0; i < line.Count(); i++)
                {
                    // Cells beyond the header count and cells under an empty header name are left
                    // out and stay DBNull.
                    if (i < Felder.Count) {
                        string fieldname = Felder[i];
                        if (!String.IsNullOrEmpty(fieldname)) 
                            dr[fieldname] = line[i];
                    }
                }
                dt.Rows.Add(dr);
            }
            dt.AcceptChanges();
            return dt;
        }

        // wg. Action Callback (Progress)
        private string StreamReadLine(StreamReader sr)
        {
            String line = sr.ReadLine();
            if (ActionCB != null && line != null) ActionCB(line);
            return line;
        }
    }
}
