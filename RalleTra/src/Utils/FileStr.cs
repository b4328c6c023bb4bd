using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RalleTra.Utils {
	/// <summary>
    /// Dieses Modul liefert Funktionen für BasisDateipfadfunktionen:
    /// Pfad-Konstruktion/Extraktion
    /// </summary>
    public class FileStr {

		/// <summary>
		/// ds dictionary wird für die eigenen env-variablen verwendet die genutzt werden sollen
		/// innerhalb eine prozesses
		/// </summary>
		private static GeneralizedStringDict<string> localEnvVars = null;
		public static GeneralizedStringDict<string> LocalEnvVars {
			get {
				if (localEnvVars==null)
					localEnvVars=new GeneralizedStringDict<string>();
				return localEnvVars;
			}
		}

        /// <summary>
        /// <para>Gibt true zurück, wenn der übergebene String ein Rootverzeichnis bezeichnet,
        /// das ohne abschließenden Backslash nicht mehr gültig wäre (e.g. C:\ ist Rootverzeichnis,
        /// C: dagegen ist der aktuelle Pfad auf Laufwerk C:)</para>
        /// <para>Siehe auch:</para><seealso cref="PfadLang"/><seealso cref="PfadKurz"/></summary>
        public static bool IsRoot(string pfad) { 
            string Root=Path.GetPathRoot(pfad);
            return Strop.Same(Root,pfad);
        }
        
        /// <summary>
        /// Liefert den übergebenen Pfad "lang" mit abschließendem Backslash zurück, d.h. fehlender
        /// Backslash wird ergänzt. Ein leerer Pfad liefert einen Leerstring.
        /// </summary>
        public static string PfadLang(string _pfad) {
            if (_pfad.Length>0) {
                if (!_pfad.EndsWith("\\"))
                    return _pfad+"\\";
                return _pfad;
            }
            return "";
        }
        
        /// <summary>
        /// Liefert den übergebenen Pfad "kurz" ohne abschließenden Backslash, außer in den
        /// Fällen, wo der Backslash notwendig ist (e.g. wenn kein relativer Pfad angegeben
        /// wird, bei bestimmten eingebauten Befehlen wie Environment.CurrentDirectory)
        /// </summary>
        public static string PfadKurz(string pfad) {
            if (pfad.Length>0) {
                if ((pfad.EndsWith("\\"))&&(!IsRoot(pfad)))
                    return pfad.Substring(0,pfad.Length-1);
                return pfad;
            }
            return "";
        }
        
        /// <summary>
        /// Entfernt eine gegenenfalls angegebene Extension aus einmen Pfad
        /// </summary>
        public static string OhneExt(string filename) {
            if (Path.HasExtension(filename))
                return Path.ChangeExtension(filename,null);
            return filename;
        }
        
        /// <summary>
        /// <para>Ermittelt aus dem gegebenen Dateipfad den Namen ohne
        /// Extension (e.g. c:\test.dll liefert test)</para>
        ///
        /// </summary>
        public static string NurName(string filename) {
            return Path.GetFileNameWithoutExtension(filename);
        }
        
        public static string NurExt(string filename) {
            if (Path.HasExtension(filename))
                return Path.GetExtension(filename);
            return "";
        }
        
        /// <summary>
        /// gibt den vollen Dateinamen zurück inkl. Extension
        /// </summary>
        public static string NameExt(string filename) {
            return Path.GetFileName(filename);
        }

        /// <summary>
        /// gibt den Pfad des Dateinamens zurück
        /// </summary>
        public static string LfwPfad(string filename) {
        	try {
                return PfadLang(Path.GetDirectoryName(filename));
        	} catch (Exception) {
        		return "";
        	}
        }

        /// <summary>
        /// Ersetzt die Extension an einem gegebenen Dateinamen durch eine gegebene.
        /// </summary>
        public static string SetzeExt(string filename, string newext) {
            return Path.ChangeExtension(filename, newext);
        }

        private static FileInfo getPgmFileInfo() {
            FileInfo pgmName = null;
            try {
                pgmName = new FileInfo(Assembly.GetEntryAssembly().Location);
            } catch {
                pgmName = new FileInfo(".\\BelsaviaControl.exe");
            }
            return pgmName;
        }
        
        /// <summary>
        /// Liefert den Pfad, in dem das Programm vorhanden ist
        /// </summary>
        public static string PgmPath() {
            return PfadLang(getPgmFileInfo().DirectoryName);
        }
        
        public static string PgmName() {
            return getPgmFileInfo().Name;
        }
        
        public static string PgmFullName() {
            return getPgmFileInfo().FullName;
        }
        
        /// <summary>
        /// gibt das temp-Verzeichnis des aktuellen User zurück / windir/temp
        /// </summary>
        public static string TempPath() {
            return PfadLang(Path.GetTempPath());
        }
        
        public static string UserAppData() {
            return PfadLang(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));    
        }

        public static string UserDesktop() {
            return PfadLang(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));    
        }
        
        /// <summary>
        /// ersetzt ein gegebenen Text (placeholder) in dem gegebenem Text (filenamewithph) mit einem anderem Text
        /// dies wird z.b für die Pfadangaben z.b [prj] mit dem eigentlichem Pfad ersetzt
        /// </summary>
        public static string ReplacePlaceHolder(string filenamewithph, string placeholder, string replacestring) {
            string Result="";
            int pos=filenamewithph.IndexOf(placeholder,StringComparison.CurrentCultureIgnoreCase);
            while (pos >= 0) {
                Result+=filenamewithph.Substring(0,pos)+
                         replacestring;
                filenamewithph=filenamewithph.Substring(pos+placeholder.Length);
                pos=filenamewithph.IndexOf(placeholder,StringComparison.CurrentCultureIgnoreCase);
            }
            return Result+filenamewithph;
        }
        
        /// <summary>
        /// Ersetzt die Environmentvariablen in einem gegebenen String (z.b. Pfadangabe) 
        /// Wobei das Dictionary für eigene Variablen verwendet wird.
        /// </summary>
        public static string ReplaceEnvironmentVars(string filename, GeneralizedStringDict<string> envvars=null) {
            string Result="";
            string var="";
            string st="";
            int lpos=filename.IndexOf("%");
            while (lpos >= 0) {
                Result+=filename.Substring(0,lpos);
                filename=filename.Substring(lpos+1);
                lpos=filename.IndexOf("%");
                if (lpos >= 0) {
                    var=filename.Substring(0,lpos);
                    filename=filename.Substring(lpos+1);
                    st="";
                    // suche erst in den übergebenen Envvars
                    if (envvars!=null)
                    	st=envvars[var];
                    if (string.IsNullOrEmpty(st)) 
                    	st=LocalEnvVars[var];
                    if (string.IsNullOrEmpty(st)) 
                    	st=Environment.GetEnvironmentVariable(var);
                    if (!string.IsNullOrEmpty(st))
                        Result+=FileStr.PfadKurz(st);
                    else
                        Result+="%"+var+"%";
                } else {
                    Result+="%"+filename;
                    filename="";
                }
                lpos=filename.IndexOf("%");
            }
            Result+=filename;
            return Result;
        }
        
        /// <summary>
        /// Ersetzt doppelte Backslashes durch einfache; ein führender Netzwerkpfad (\\) bleibt erhalten.
        /// </summary>
        public static string MakeCorrectPath(string path) {
            if (path==null) 
            	return "";
            // doppelte backslashes sind nicht zulässig.
            string sPath="";
            // wenn das netzwerkverzeichnis angegeben ist (\\...) ist das erlaubt
            if (path.StartsWith("\\\\")) {
               sPath="\\\\";
               path=path.Substring(2);
            }
            while (!string.IsNullOrEmpty(path)) {
                if (path.StartsWith("\\\\")) {
                    sPath+="\\";
                    path=path.Substring(2);
                } else {
                    sPath+=path.Substring(0,1);
                    path=path.Substring(1);
                }
            }
            return sPath;
        }
        
        /// <summary>
        /// prüft ob der angegebene Dateiname gültig ist, indem die Datei testweise angelegt und wieder gelöscht wird
        /// </summary>
        /// <param name="f">Datei oder Pfad</param>
        public static bool IsValidFileName(string f) {
            bool ret=true;
            if (FileOp.FileExists(f)) return ret; // vorhandene dateien müssen nicht korrigiert werden
            try {
                FileStream fs = new FileStream(f, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
                try {
                } finally {
                    if (fs!=null) fs.Dispose();
                }
                FileOp.DeleteFile(f);
            } catch {
                ret=false;
            }
            return ret;
        }
        
        /// <summary>
        /// Ersetzt Zeichen, die nicht für den Dateinamen verwendet werden
        /// dürfen, durch Unterstrich.
        /// </summary>
        public static string ErsetzeUngueltigeZeichen(string filename) {
            if (string.IsNullOrEmpty(filename)) return filename;
            char[] inv_characters = new char[] {'<', '>', '|', '\\', '/', ':', '^', '*', '?', '"', '.'};
            foreach(char c in inv_characters)
                filename=filename.Replace(c, '_');
            return filename;
        }
        
    } // class
	
	class StringCaseInsensitiveComparer : IEqualityComparer <string> {
        
        public bool Equals(string s1, string s2) {
            return Strop.Same(s1,s2);
        }

        public int GetHashCode(string s) {
            return Strop.Normiere(s).GetHashCode();
        }

    }
} // namespace
