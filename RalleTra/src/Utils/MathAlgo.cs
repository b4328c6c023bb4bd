/*
 * Splits a total into weighted parts fixed to a given number of decimals that still add up to the
 * total, by largest-remainder (Hare-Niemeyer) apportionment. Each input is scaled by total over
 * input sum and cut down to the decimal grid. The grid units lost by cutting are then handed out
 * one at a time, largest remainder first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalleTra.Utils
{
    public class MathAlgo
    {
        /// <summary>
        /// Tolerance used by DoubleGleich; two values count as equal only when their difference is
        /// strictly below it.
        /// </summary>
        public static double DELTA_DOUBLE_GLEICH = 0.005;

        /// <summary>
        /// Hare-Niemeyer-Methode
        /// </summary>
        /// <param name="Sum"></param>
        /// <param name="Input"></param>
        /// <param name="Decimals"></param>
        /// <returns></returns>
        public static List<double> HareNiemeyer(double Sum, List<double> Input, int Decimals)
        {
            double dArgument, dDivider, dGanzzahlMin, dGanzzahlSum, dRestsAddiert;
            List<double> dQuotenList, dGanzzahlList, dRestList, dRankingList;

            if (Decimals < 0) Decimals = 0;
            if (Decimals > 12) Decimals = 12;

            //Quotenteiler ermitteln
            dDivider = Input.Sum();

            //Quoten ermitteln
            if (dDivider != 0)
                dDivider = Sum / dDivider;
            else dDivider = 0;

            //Ganzzahlige Teilung und Reststimmen ermitteln
            dQuotenList = new List<double>();
            foreach (double dBetrag in Input)
            {
                dArgument = dBetrag;
                dQuotenList.Add(dArgument * dDivider);
            }

            // folgende Berechnung durchführen:
            // Sum soll auf das Dezimal genau verteilt werden
            // 1 Betrag wird auf n Nachkommastellen heruntergerechnet
            // 2 daraus errechne Rest der abgeschnittenen Nachkommastellen
            // 
            // Beispiel: Dezimal = 0
            // Betrag wird auf 0 Nachkommastellen abgeschnitten: 1.56 => 1
            // Rest von 1.56 aufaddieren

            double Factor = Math.Pow(10, Decimals);

            dGanzzahlList = new List<double>();
            dRestList = new List<double>();

            foreach (double dBetrag in dQuotenList)
            {
                dArgument = dBetrag;
                dGanzzahlMin = Math.Truncate(dArgument * Factor) / Factor;
                dGanzzahlList.Add(dGanzzahlMin);

                dRestsAddiert = Math.Round(dArgument - dGanzzahlMin, Decimals + 3);
                dRestList.Add(dRestsAddiert);
            }

            // Number of grid units to hand out. Example: Sum 10, inputs {1,1,1}, Decimals 0: each
            // quota 3.333 truncates to 3 with remainder 0.333, the remainders total 0.999, and
            // that rounds to 1 unit.
            dGanzzahlSum = Math.Round(dRestList.Sum() * Factor, 0);

            //Rankings ermitteln
            dRankingList = new List<double>();
            foreach (double d in dRestList)
            {
                // Rank 1 is the largest remainder; equal remainders share a rank, so ranks can
                // skip (two at rank 1 means none at rank 2).
                dRankingList.Add(dRestList.Where(x => x > d).Count() + 1);
            }

            //Aufrunden
            int ranking = 1;
            while (dGanzzahlSum > 0)
            {
                int intAnzahlStellen = dRankingList.Where(x => x == ranking).Count();
                int lastIndex = 0;
                for (int I = 0; I < intAnzahlStellen; I++)
                {
                    if (dGanzzahlSum <= 0) break; //fail-save

                    // Tied entries of one rank get units in index order; in the example all three
                    // rank 1, so index 0 gets the unit and the result is {4,3,3}.
                    int wkit = dRankingList.IndexOf(ranking, lastIndex);
                    lastIndex = wkit + 1;
                    dGanzzahlList[wkit] += 1 / Factor;
                    dGanzzahlSum--;
                }
                ranking++;
            }
            return dGanzzahlList;
        }

        public static double RundeKaufm(double betrag, int nk)
        {
            decimal bf = (decimal)betrag;
            // AwayFromZero in decimal sends halves away from zero, e.g. 2.5 to 3 and -2.5 to -3.
            return (double)Math.Round(bf, nk, MidpointRounding.AwayFromZero);
        }

        public static bool InEpsilon(double zahl1, double zahl2, double epsilon)
        {
            return Math.Abs(zahl1 - zahl2) < Math.Abs(epsilon);
        }

        public static bool DoubleGleich(double zahl1, double zahl2)
        {
            return InEpsilon(zahl1, zahl2, DELTA_DOUBLE_GLEICH);
        }

    }

}
