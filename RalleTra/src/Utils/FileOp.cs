using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace RalleTra.Utils {
    /// <summary>
    /// Das FileOp Modul fasst alle wichtigen Funktionen in Bezug auf
    /// die Datei und den Verzeichnisoperationen von Strop.FileStr, wie LoeschePfadUndVerzeichnis, Datei loeschen, kopieren oder verschieben ,
    /// sowie die Funktionen von OpenFileFinder
    /// Rueckgaben und Erkennung von Fehlern - ist jedem selbst überlassen (Try Catch...)   (!)
    /// </summary>
    public class FileOp {

        /// <summary>
        /// Kopiert die Quelldatei src in die Zieldatei dest.
        /// Existiert die Zieldatei schon, wird false zurückgegeben.
        /// Ist entweder die Quelldatei nicht vorhanden oder der Zielpfad existiert nicht (und kann nicht angelegt
        /// werden), wird ebenfalls false zurückgegeben. Bei Erfolg wird true zurückgegeben.
        /// Die Funktion wirft keine Exceptions (selbst wenn z.B. das Ziel nicht beschreibbar ist)
        /// </summary>
        public static bool CopyFile(string src, string dest) {
            return CopyFile(src, dest, false);
        }

        /// <summary>
        /// Kopiert die Quelldatei src in die Zieldatei dest.
        /// Ist overwrite=false und die Zieldatei schon, existiert wird false zurückgegeben.
        /// Ist entweder die Quelldatei nicht vorhanden oder der Zielpfad existiert nicht (und kann nicht angelegt
        /// werden), wird ebenfalls false zurückgegeben. Bei Erfolg wird true zurückgegeben.
        /// Die Funktion wirft keine Exceptions (selbst wenn z.B. das Ziel nicht beschreibbar ist)
        /// </summary>
        public static bool CopyFile(string src, string dest, bool overwrite) {
            string destpath = FileStr.LfwPfad(dest);
            if ((!FileExists(src)) || ((!overwrite) && (FileExists(dest)))) {
                return false;
            }
            if (!Directory.Exists(destpath)) {
                try {
                    Directory.CreateDirectory(destpath);
                } catch (Exception) {
                    return false;
                }
            }
            try {
                File.Copy(src, dest, overwrite);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Verschiebt die Quelldatei src in die Zieldatei dest.
        /// Existiert die Zieldatei schon, wird false zurückgegeben.
        /// Ist entweder die Quelldatei nicht vorhanden oder der Zielpfad existiert nicht (und kann nicht angelegt
        /// werden), wird ebenfalls false zurückgegeben. Ist die Quelldatei, e.g. Schreibgeschützt, wird false zurückgegeben.
        /// Bei Erfolg wird true zurückgegeben.
        /// Die Funktion wirft keine Exceptions (selbst wenn z.B. das Ziel nicht beschreibbar ist)
        /// </summary>
        public static bool MoveFile(string src, string dest) {
            return MoveFile(src, dest, false);
        }

        /// <summary>
        /// Verschiebt die Quelldatei src in die Zieldatei dest.
        /// Ist entweder die Quelldatei nicht vorhanden oder der Zielpfad existiert nicht (und kann nicht angelegt
        /// werden), wird ebenfalls false zurückgegeben. Ist die Quelldatei, e.g. Schreibgeschützt, wird false zurückgegeben.
        /// Ist overwrite=false und die Zieldatei schon, existiert, wird ebenfalls false zurückgegeben.
        /// Bei Erfolg wird true zurückgegeben.
        /// Die Funktion wirft keine Exceptions (selbst wenn z.B. das Ziel nicht beschreibbar ist)
        /// </summary>
        public static bool MoveFile(string src, string dest, bool overwrite) {
            bool ok = CopyFile(src, dest, overwrite);
            if (ok) {
                try {
                    File.Delete(src);
                    ok = true;
                } catch (Exception) {
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// Löscht die angegebene Datei und liefert true bei Erfolg; false, wenn ein Fehler aufgetreten ist.
        /// </summary>
        public static bool DeleteFile(string src) {
            try {
                File.Delete(src);
                return true;
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Untersucht, ob eine Datei existiert.
        /// Liegt ein Fehler vor (z.B. Zugriffsrechte) oder wenn Datei nicht existiert, wird immer false = nicht existent
        /// zurückgeliefert.
        /// </summary>
        public static bool FileExists(string filename) {
            return File.Exists(filename);
        }

        /// <summary>
        /// Untersucht ob der angegebene Pfad (pathname) existiert.
        /// Wird bei einem Fehler false zurückgegeben, z.B. wenn keine Zugriffsrechte auf das Verzeichnis bestehen.
        /// </summary>
        public static bool DirExists(string pathname) {
        	try {
                return Directory.Exists(FileStr.PfadKurz(pathname));
        	} catch (Exception) {
        		return false;
        	}
        }

        /// <summary>
        /// Stellt sicher, dass der angegebene Pfad vorhanden ist. Wenn dies nicht der Fall ist, wird versucht,
        /// das entsprechende Verzeichnis anzulegen. Ist bei Erfolg true, bei Fehlschlag false
        /// Die Methode wirft deshalb keine Exception, weil angenommen wird, dass häufig geprüft wird,
        /// ob ein Pfad existiert, anstatt immer von der Existenz ausgehen zu können.
        /// </summary>
        public static bool ForceDirs(string pathname) {
        	try {
                Directory.CreateDirectory(pathname);
                return true;
        	} catch (Exception) {
        		return false;
        	}
        }

        /// <summary>
        /// Liefert die Dateigröße der angegebenen Datei in Bytes; -1, wenn ein Fehler aufgetreten ist.
        /// </summary>
        public static long FileSize(string filename) {
            long Result = -1;
        	try {
                if (FileExists(filename)) {
                    FileInfo fi = new FileInfo(filename);
                    Result = fi.Length;
                }
            } catch (Exception) {
            }
            return Result;
        }

       /// <summary>
        /// Kopiert die Datei aus src nach Dest; overwrite bestimmt, ob die Datei bei existierender Zieldatei überschrieben wird.
        /// Bei fehlgeschlagenem Kopiervorgang wird false zurückgegeben.
        /// Stellung von Pfaden und Berechtigungen liegt in der Verantwortung des aufrufenden Programms.
        /// </summary>
        protected static bool fileCopy(string src, string dest, bool overwrite) {
            if ((!overwrite) && (File.Exists(dest)))
                return false;
            File.Copy(src, dest,overwrite);
            return File.Exists(dest);
        }

        /// <summary>
        /// Kopiert die angegebene Datei aus Gründen der Sicherheit  in das Temporärverzeichnis.
        /// Liegt ein Fehler vor, wird ein Leerstring zurückgegeben.
        /// </summary>
        public static string CopyFileToTemp(string orgfilename) {
            string tn = FileStr.TempPath() + Strop.GetUniqueID() + FileStr.NurExt(orgfilename);
            try {
                if (!CopyFile(orgfilename, tn, true))
                    return "";
                return tn;
            } catch (Exception) {
                return "";
            }
        }
                
        /// <summary>
        /// Liefert den gegebenen Dateinamen unverändert zurück.
        /// </summary>
        public static string MakeValidFilename(string filename) {
            return filename;
        }

        /// <summary>
        /// zeitpunkt der letzen dateiänderung
        /// </summary>
        public static DateTime FileDate(string filename) {
            return File.GetLastWriteTime(filename);
        }

        /// <summary>
        /// Ermittelt, welche Dateien sich in einem Verzeichnis befinden.
        /// </summary>
        public static List<string> ListFiles(string directory) {
            List<string> Result = new List<string>();
            foreach (string f in Directory.EnumerateFiles(directory))
                Result.Add(f);    
            return Result;
        }

        /// <summary>
        /// Ermittelt, welche Unterverzeichnisse sich in einem Verzeichnis befinden.
        /// </summary>
        public static List<string> ListDirs(string directory) {
            List<string> Result = new List<string>();
            foreach(string d in Directory.EnumerateDirectories(directory))
                Result.Add(d);
            return Result;
        }

        /// <summary>
        /// Startet die angegebene Datei mit gegebenenfalls Parametern Exception bei fehler
        /// </summary>
        /// <param name="command">Anwendung zum Starten</param>
        /// <param name="param">Kommandoparameter</param>
        public static bool StartPgm(string command, string param = "")
        {
            Process prog=System.Diagnostics.Process.Start(command,param);
            return prog!=null;
        }

        /// <summary>
        /// prüft ob die datei lesend bearbeitet werden kann
        /// </summary>
        public static bool CanOpenForRead(string filename) {
            if(!FileOp.FileExists(filename))
                return false;
            return TryOpen(filename,FileMode.Open,FileAccess.Read, FileShare.Read);
        }

        /// <summary>
        /// prüft, ob die datei exklusiv geöffnet werden kann.
        /// </summary>
        /// <param name="filename">name der datei</param>
        public static bool CanAccessExclusive(string filename) {
            if(!FileOp.FileExists(filename))
                return false;
            return TryOpen(filename,FileMode.Open,FileAccess.ReadWrite, FileShare.Delete);
        }
        
        /// <summary>
        /// kann datei geöffnet werden prüfung auf gesperrte dateien
        /// </summary>
        /// <param name="filePath">pfadbezeichnung</param>
        /// <param name="fileMode">öffnungsmodus (lesend/schreibend)</param>
        /// <param name="fileAccess">kann gelesen oder geschrieben werden?</param>
        /// <param name="fileShare">exklusiver zugriff</param>
        private static bool TryOpen(string filePath, FileMode fileMode, FileAccess fileAccess, FileShare fileShare) {
                      
            bool retVal = false;
            FileStream fs = null;
            try {
                fs = File.Open(filePath, fileMode, fileAccess, fileShare);
                retVal = true; // file was able to be opened
            } catch {
                retVal = false; // file was NOT able to be opened                              
            } finally {
                if (fs != null) {
                    fs.Dispose();
                    fs = null;
                }
            }
            return retVal;
        }
        
        /// <summary>
        /// Öffnet die Datei mit der zugeordneten Anwendung
        /// </summary>
        /// <param name="filename">datei</param>
        public static bool OpenFile(string filename) {
            Process.Start(new ProcessStartInfo{
                Arguments = "",
                FileName = filename
            });
            return true;
        }

        /// <summary>
        /// Erstellt eine Kopie von der Datei
        /// </summary>
        /// <param name="oldFilename">Dateiname</param>
        public static string DuplicateFile(string oldFilename) {
            string Result = "";
            if(FileExists(oldFilename)) {
                string pfad = FileStr.LfwPfad(oldFilename);
                string DupeName = FileStr.NurName(oldFilename);
                string Extension = FileStr.NurExt(oldFilename);
                Result = FileStr.PfadLang(pfad) + DupeName + " - Kopie" + Extension;

                int cnt = 2;
                while (FileExists(Result)) {
                    Result = FileStr.PfadLang(pfad) + DupeName + string.Format(" - Kopie ({0})", cnt) + Extension;
                    cnt++;
                }
                // A failed copy gives "", as a missing source does.
                if (!CopyFile(oldFilename, Result))
                    Result = "";
            }
            return Result;
        }
    }
}
