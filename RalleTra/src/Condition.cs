/*
 * Models one rule that hides a table, a table row or a field depending on how a value compares
 * with a stored one, and round-trips that rule through a compact string. Chiffre builds the
 * string, FromChiffre and the string constructor parse it, and IsValidChiffre checks its
 * separators before ToString uses it. ValueHitsCondition compares numerically when both sides
 * parse as numbers and otherwise by text.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalleTra.Utils;
using RalleTra.Utils.DB;

namespace RalleTra
{
    public class Condition
    {
        public enum Kontexts : byte { TabelleAusblenden, ZeileAusblenden, FeldAusblenden }
        public enum Operators : byte { kleiner, größer, gleich, ungleich }

        public Kontexts Kontext;//TabelleAusblenden, ZeileAusblenden, dieFelderAusblenden
        public Operators Operator;//kleiner größer gleich, ungleich
        public byte PrototypNummer;//Bedingungstyp 1-4

        public string Parameter;//zu prüfende Kürzel, falls angegeben
        public string DisplayParameter;//Leserliche Form des Kürzels

        public string Value;//zu vergleichender Wert
        public string Chiffre //Chiffre
        {
            get
            {
                // The first digit merges Kontext and PrototypNummer. FromChiffre reads 0 and 1 as
                // a Kontext, and anything higher as FeldAusblenden with the digit minus 2 as
                // PrototypNummer. So field rule 3 gives '5' and comes back as field rule 3. Only
                // the first digit of the sum is kept.
                char iK = (((byte)Kontext) + PrototypNummer).ToString()[0];
                return iK + ((byte)Operator).ToString() + WordTable.GetWordChiffre(Parameter) + "§" + DisplayParameter + "|" + Value;
            }
        }

        public void FromChiffre(string sChiffre)
        {//TbAu*0|&lt;leer32 einzeilig getestet
            try
            {
                byte bKontex = byte.Parse(sChiffre.Substring(0, 1));

                if (bKontex > 1)
                {
                    PrototypNummer = (byte)(bKontex - 2);
                    Kontext = Kontexts.FeldAusblenden;
                }
                else
                {
                    Kontext = (Kontexts)bKontex;
                }

                Operator = (Operators)byte.Parse(sChiffre.Substring(1, 1));
                // The text between position 2 and the first '|' holds the encoded parameter and
                // the display form, separated by '§'. The encoded part goes back through
                // WordTable.GetTag.
                string[] sParameters = sChiffre.Substring(2, sChiffre.IndexOf('|') - 2).Split('§');
                Parameter = WordTable.GetTag(sParameters[0]);
                DisplayParameter = sParameters[1];

                string[] sValues = sChiffre.Split('|');
                Value = sValues[1];
            }
            catch
            {
                // Any parse or index failure lands here, for example a missing '|' or '§'. Every
                // field is then reset to the parameterless constructor's defaults instead of
                // throwing.
                Kontext = Kontexts.TabelleAusblenden;
                Operator = Operators.gleich;
                Parameter = string.Empty;
                DisplayParameter = string.Empty;
                Value = string.Empty;
                PrototypNummer = 0;
            }
        }

        private static Dictionary<Operators, string> OperatorToString = new Dictionary<Operators, string>{{ Operators.gleich, "gleich"},{ Operators.ungleich,"ungleich"},
                                                                                        {Operators.größer,"größer" },{Operators.kleiner,"kleiner" } };
        private static Dictionary<Kontexts, string> KontextToString = new Dictionary<Kontexts, string>{{ Kontexts.TabelleAusblenden, "Diese Tabelle ausblenden, wenn"},{ Kontexts.ZeileAusblenden,"Eine Tabellenzeile ausblenden, wenn"},
                                                                                        {Kontexts.FeldAusblenden,"Dieses Feld, wenn" } };
        /// <summary>
        /// Labels PrototypNummer 0 to 7 as '1: ' to '8: '. A higher number makes ToString throw on
        /// the lookup.
        /// </summary>
        private static Dictionary<byte, string> ByteToString = new Dictionary<byte, string>{{ 0, "1: "},{ 1,"2: "},
                                                                                        {2,"3: " },{3,"4: " },{4,"5: " },{5,"6: " },{6,"7: " },{7,"8: " } };
        public override string ToString()
        {
            if (!IsValidChiffre(Chiffre))
                return "Keine gültige Bedingung";
            return ByteToString[PrototypNummer] + " " + KontextToString[Kontext] + " Parameter: '" + DisplayParameter + "' " + OperatorToString[Operator] + ": '" + Value.ToString() + "' ist.";
        }

        /// <summary>
        /// The input is compared against Value, so größer means sValue is the greater one. For
        /// example, with Value "100 €" and sValue "150,5" under a comma-decimal culture, '€' and
        /// spaces are stripped, and 150.5 &gt; 100 holds.
        /// </summary>
        public bool ValueHitsCondition(object sValue)
        {
            if (sValue == null)
                return Value == null;

            double dblCmp1, dblCmp2;
            try
            {
                dblCmp1 = double.Parse(Value.Replace("€", "").Replace(" ", ""));
                dblCmp2 = double.Parse(sValue.ToString().Replace("€", "").Replace(" ", ""));

                switch (Operator)
                {
                    case Operators.gleich:
                        return dblCmp2 == dblCmp1;
                    case Operators.ungleich:
                        return dblCmp2 != dblCmp1;
                    case Operators.größer:
                        return dblCmp2 > dblCmp1;
                    case Operators.kleiner:
                        return dblCmp2 < dblCmp1;
                }
            }
            catch { }

            // Reached when either side fails to parse as a number. In this case größer and kleiner
            // always give false.
            string sText = sValue.ToString().Trim();
            // This overwrites the Value field itself, so later Chiffre and ToString calls show an
            // empty value.
            if (Value == "&lt;leer&gt;")//zwecks Chiffrierfreundlichkeit
            {
                Value = "";
            }
            switch (Operator)
            {
                case Operators.gleich:
                    return Strop.Same(sText, Value);
                case Operators.ungleich:
                    return !Strop.Same(sText, Value);
            }
            return false;
        }

        public static bool IsValidChiffre(string sChiffre)
        {
            // Requires exactly one '|' and one '§', with '§' first and at index 3 or later. This
            // leaves at least one encoded-parameter character after the two leading digits.
            if (sChiffre.Count(c => c == '|') != 1)
                return false;
            if (sChiffre.Count(c => c == '§') != 1)
                return false;
            if (sChiffre.IndexOf('|') < sChiffre.IndexOf('§'))
                return false;
            if(sChiffre.IndexOf('§')<3)
                return false;
            if (sChiffre.IndexOf('§') == sChiffre.IndexOf('|') + 1)
                return false;

            return true;
        }

        public Condition()
        {
            Kontext = Kontexts.TabelleAusblenden;
            Operator = Operators.gleich;
            DisplayParameter = string.Empty;
            Parameter = string.Empty;
            Value = string.Empty;
            PrototypNummer = 0;
        }
        public Condition(string sChiffre)
        {
            FromChiffre(sChiffre);
        }
    }
   
}
