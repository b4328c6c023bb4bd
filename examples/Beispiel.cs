// The library's short example: prints what RalleTra makes of a CSV file (CSVReader) or a settings file (CfgFileOld).
using System;
using System.Text;
using RalleTra.Utils;

class Beispiel
{
    static void Main(string[] args)
    {
        if (args[0].EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
        {
            var csv = new CSVReader(args[0], Encoding.UTF8);
            csv.Read();
            foreach (var zeile in csv.Zeilen)
                foreach (var feld in csv.Felder)
                    Console.WriteLine(feld + ": " + csv.GetField(feld, zeile));
        }
        else
        {
            var cfg = new CfgFileOld(args[0]);
            foreach (var sektion in cfg.getAllCaptions())
                foreach (var eintrag in cfg.getCaption(sektion))
                    Console.WriteLine("[" + sektion + "] " + eintrag.Key + " = " + eintrag.Value);
        }
    }
}
