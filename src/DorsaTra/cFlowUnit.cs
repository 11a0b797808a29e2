/*
 * Converts flow readings between 14 named units and formats them as fixed-width text. Input values
 * are taken to be in the unit at index 0 ("SmL/min"), and each unit's factor divided by that first
 * factor gives the multiplier into the unit. Convert goes from one unit back to the index-0 unit
 * and then on to another. A static constructor builds a table of range classes, each with a
 * decimal-place count per unit. getRangeClass picks a class from a full-scale range, and the
 * range-based resolution, fixed conversion and string methods go through it. Every table is
 * indexed by the integer value of eFlowUnits, so the names, the factors and each decimal list must
 * keep the same order and length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tex.MathFunctions;

namespace DorsaTra
{
    public class cFlowUnit
    {
        /// <summary>
        /// One range class: a full-scale Range and, in eFlowUnits order, the number of decimal
        /// places each unit uses for the rounding step and for display.
        /// </summary>
        private struct tFlowResolution
        {
            public float Range;
            public List<int> DecimalPlaces;
        }

        /// <summary>
        /// Display names, indexed by the integer value of eFlowUnits. getUnitName does no bounds
        /// check, so a value past the last entry throws IndexOutOfRangeException.
        /// </summary>
        static string[] flowUnitNames =
        {
            "SmL/min",
            "Scm³/min",
            "Sccm",
            "SmL/h",
            "Scm³/h",
            "Scch",
            "SL/h",
            "SL/min",
            "Slpm",
            "Sm³/min",
            "Sm³/s",
            "Smm³/s",
            "SmL/s",
            "Scm³/s"
        };

        /// <summary>
        /// Only the ratios between factors matter. For example, SL/min over the first factor is
        /// 60E3 / 60E6 = 0.001, so 1500 in the index-0 unit becomes 1.5 SL/min.
        /// </summary>
        static double[] flowUnitsFactors = {
            60E6 , // SmL/min
            60E6 , // Scm³/min
            60E6 , // Sccm
            3600E6 , // SmL/h
            3600E6 , // Scm³/h
            3600E6 , // Scch
            3600.0E3 , // SL/h
            60.000E3 , // SL/min
            60.000E3 , // Slpm
            60.0 , // Sm³/min
            1.0 , // Sm³/s
            1000.0E6 , // Smm³/s
            1000.0E3 , // SmL/s
            1.0E6 , // Scm³/s
        };

        /// <summary>
        /// Range classes, filled once by the static constructor and only read afterwards.
        /// </summary>
        private static readonly List<tFlowResolution> Resolutions; // Faixa , Casas Decimais

        /// <summary>
        /// Adds ten classes, from Range 10 up to 200000. Every decimal-place entry here is 3, so
        /// each class and unit gives a resolution of 0.001. Each list needs 14 entries, one per
        /// name, or lookups for the later units go out of bounds.
        /// </summary>
        static cFlowUnit()
        {
            Resolutions = new List<tFlowResolution>();

            tFlowResolution tf;

            // faixa 10 l/min
            tf = new tFlowResolution();
            tf.Range = 10;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 50 l/min
            tf = new tFlowResolution();
            tf.Range = 50;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 100 l/min
            tf = new tFlowResolution();
            tf.Range = 100;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 200 l/min
            tf = new tFlowResolution();
            tf.Range = 200;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 500 l/min
            tf = new tFlowResolution();
            tf.Range = 500;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 5000 l/min
            tf = new tFlowResolution();
            tf.Range = 5000;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 20000 l/min
            tf = new tFlowResolution();
            tf.Range = 20000;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 50000 l/min
            tf = new tFlowResolution();
            tf.Range = 50000;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 100000 l/min
            tf = new tFlowResolution();
            tf.Range = 100000;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);

            // faixa 200000 l/min
            tf = new tFlowResolution();
            tf.Range = 200000;
            tf.DecimalPlaces = new List<int> {
                3, // SmL/min
                3, // Scm³/min
                3, // Sccm
                3, // SmL/h
                3, // Scm³/h
                3, // Scch
                3, // SL/h
                3, // SL/min
                3, // Slpm
                3, // Sm³/min
                3, // Sm³/s
                3, // Smm³/s
                3, // SmL/s
                3, // Scm³/s
            };
            Resolutions.Add(tf);
        }

        public static string getUnitName(eFlowUnits unit)
        {
            return flowUnitNames[(int)unit];
        }
        /// <summary>
        /// Returns the index of the class with the largest Range that is not above range, scanning
        /// every entry so table order does not matter. For 150 the candidates are 10, 50 and 100,
        /// and the result is 2. For 1e6 the result is 9. For 5, or any negative value, no class
        /// qualifies and class 0 is used.
        /// </summary>
        public static int getRangeClass(float range)
        {

            // find largest range not greater than range
            int index = 0;
            bool bFound = false;
            int i;
            for (i = 0; i < Resolutions.Count; i++)
                if (Resolutions[i].Range <= range)
                    if ((!bFound || (Resolutions[i].Range > Resolutions[index].Range)))
                    {
                        index = i;
                        bFound = true;
                    }

            if (!bFound)
                return 0;

            return index;
        }
        /// <summary>
        /// Turns the class's decimal places into a step of 10^-places, so 3 places give 0.001.
        /// </summary>
        public static float getResolution(eFlowUnits unit, float range)
        {
            int DecimalPlaces = Resolutions[getRangeClass(range)].DecimalPlaces[(int)unit];
            return (float)Math.Pow(10, -DecimalPlaces);
        }
        public static int getDecimalPlaces(eFlowUnits unit, float range)
        {
            return Resolutions[getRangeClass(range)].DecimalPlaces[(int)unit];
        }
        /// <summary>
        /// Same as the range overload, but takes a class index directly, which must be below
        /// Resolutions.Count.
        /// </summary>
        public static float getResolution(eFlowUnits unit, int rangeClass)
        {
            int DecimalPlaces = Resolutions[rangeClass].DecimalPlaces[(int)unit];
            return (float)Math.Pow(10, -DecimalPlaces);
        }
        public static int getDecimalPlaces(ePressureUnits unit, int rangeClass)
        {
            return Resolutions[rangeClass].DecimalPlaces[(int)unit];
        }
        /// <summary>
        /// Multiplier from the index-0 unit into unit. For SL/h it is 3600E3 / 60E6 = 0.06.
        /// </summary>
        public static float convertFlowUnit(eFlowUnits unit)
        {
            return (float)(flowUnitsFactors[(int)unit] / flowUnitsFactors[0]);
        }
        /// <summary>
        /// With fix false this is a plain multiply. With fix true, the converted value and the
        /// range's resolution step are both passed to cMathFunctions.fixValue.
        /// </summary>
        public static float convertFlowUnit(float fValue, eFlowUnits unit, float range, bool fix)
        {
            if (!fix)
                return fValue * convertFlowUnit(unit);
            else
                return cMathFunctions.fixValue(fValue * convertFlowUnit(unit), getResolution(unit, range));
        }
        public static float convertFlowUnit(float fValue, eFlowUnits unit, int rangeClass, bool fix)
        {
            if (!fix)
                return fValue * convertFlowUnit(unit);
            else
                return cMathFunctions.fixValue(fValue * convertFlowUnit(unit), getResolution(unit, rangeClass));
        }
        public static float convertFlowUnit(float fValue, eFlowUnits unit)
        {
            return fValue * convertFlowUnit(unit);
        }
        /// <summary>
        /// ToList builds a new list on each call, so callers can change it without touching the
        /// name table.
        /// </summary>
        public static List<string> getUnitsNames()
        {
            return flowUnitNames.ToList<string>();
        }
        private int count()
        {
            return flowUnitNames.Count<string>();
        }

        /// <summary>
        /// Applies fixValue with the step for the unit and range, then pads the number to a width
        /// of the range's integer digits, plus the decimals, plus one for the point. Range 500 with
        /// 3 places gives "{0,7:F3}", so 1.5 prints as "  1.500". When PrintUnit is true, a space
        /// and the unit name follow.
        /// </summary>
        public static string GetFlowString(float pressure, eFlowUnits Unit, float Range, bool PrintUnit)
        {
            int DecimalPlaces = getDecimalPlaces(Unit, Range);
            string UnitName = getUnitName(Unit);
            string sRange = Range.ToString("0");
            pressure = cMathFunctions.fixValue(pressure, (float)Math.Pow(10, -DecimalPlaces));
            string formatString = "{0," + ((sRange.Length) + (DecimalPlaces) + 1).ToString("0") + ":F" + DecimalPlaces.ToString("0") + "}";
            if (PrintUnit)
                return string.Format(formatString, pressure) + " " + UnitName;
            else
                return string.Format(formatString, pressure);

        }

        /// <summary>
        /// AditionalDecimalPlaces is added to the table's count for both the rounding step and the
        /// width. With Range 500 and one extra place, the format becomes "{0,8:F4}".
        /// </summary>
        public static string GetFlowString(float pressure, eFlowUnits Unit, float Range, bool PrintUnit, int AditionalDecimalPlaces)
        {
            int DecimalPlaces = getDecimalPlaces(Unit, Range) + AditionalDecimalPlaces;
            string UnitName = getUnitName(Unit);
            string sRange = Range.ToString("0");
            pressure = (float)cMathFunctions.fixValue(pressure, (float)Math.Pow(10, -DecimalPlaces));
            string formatString = "{0," + ((sRange.Length) + (DecimalPlaces) + 1).ToString("0") + ":F" + DecimalPlaces.ToString("0") + "}";
            if (PrintUnit)
                return string.Format(formatString, pressure) + " " + UnitName;
            else
                return string.Format(formatString, pressure);

        }

        /// <summary>
        /// Divides into the index-0 unit, then multiplies into the target. For example, 2 SL/min /
        /// 0.001 = 2000, and 2000 times 0.06 gives 120 SL/h.
        /// </summary>
        public static float Convert(float fromValue, eFlowUnits fromUnit, eFlowUnits toUnit)
        {
            return fromValue / convertFlowUnit(fromUnit) * convertFlowUnit(toUnit);
        }
    }
}
