/*
 * Converts pressure readings between 11 named units and formats them as fixed-width text, using
 * the same scheme as the flow unit class. Input values are taken to be in the index-0 unit, Pa,
 * whose factor ratio is 1. Every table is indexed by the integer value of ePressureUnits. Three
 * range classes, chosen by full scale, give each unit its own decimal-place count, and smaller
 * ranges get more places.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tex.MathFunctions;

namespace DorsaTra
{
    public class cPressureUnit
    {

        private struct tPressureResolution
        {
            public float Range;
            public List<int> DecimalPlaces;
        }

        static string[] pressureUnitNames =
        {
            "Pa",
            "kPa",
            "MPa",
            "hPa",
            "bar",
            "mbar",
            "psi",
            "mmca",
            "cmca",
            "kgf/cm²",
            "mmHg"
        };

        /// <summary>
        /// Only ratios to the first entry matter. For bar the ratio is 1000 / 100E6 = 1E-5, so
        /// 100000 Pa becomes 1 bar.
        /// </summary>
        static double[] pressureUnitsFactors = {
            100.0E6 , // Pa
            100.0E3 , // kPa
            100.0E0 , // MPa
            1.0E6 , // Hpa
            1000.0 , // bar
            1.0E6 , // mbar
            14504.0 , // psi
            10197162.0 , // mmca
            1019716.2 , // cmca
            1019.716 , // kgf/cm²
            750061.0 , // mmHg
        };
        /// <summary>
        /// Three classes, at 10e3, 50e3 and 500e3, each holding 11 decimal-place counts in the same
        /// order as the names.
        /// </summary>
        private static readonly List<tPressureResolution> Resolutions; // Faixa , Casas Decimais

        static cPressureUnit()
        {
            Resolutions = new List<tPressureResolution>();

            tPressureResolution tf;

            tf = new tPressureResolution();
            tf.Range = 10e3f;
            tf.DecimalPlaces = new List<int> { 0, 3, 6, 2, 5, 2, 4, 1, 2, 5, 2 }; // Pa, kPa, MPa, hPa, bar, mbar, psi, mmca, cmca, kgf/cm², mmHg
            Resolutions.Add(tf);
            tf = new tPressureResolution();
            tf.Range = 50e3f;
            tf.DecimalPlaces = new List<int> { 0, 2, 5, 1, 4, 1, 3, 0, 1, 4, 1 }; // Pa, kPa, MPa, hPa, bar, mbar, psi, mmca, cmca, kgf/cm², mmHg
            Resolutions.Add(tf);
            tf = new tPressureResolution();
            tf.Range = 500e3f;
            tf.DecimalPlaces = new List<int> { 0, 1, 4, 0, 3, 0, 2, 0, 0, 3, 0 }; // Pa, kPa, MPa, hPa, bar, mbar, psi, mmca, cmca, kgf/cm², mmHg
            Resolutions.Add(tf);

        }

        public static string getUnitName(ePressureUnits unit)
        {
            return pressureUnitNames[(int)unit];
        }
        /// <summary>
        /// Picks the largest class Range that is not above range. For example, 100e3 selects the
        /// 50e3 class (index 1), where kPa has 2 places. Anything below 10e3, including 0, falls
        /// back to class 0, which has the most places for every unit.
        /// </summary>
        public static int getRangeClass(double range)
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
        public static float getResolution(ePressureUnits unit, float range)
        {
            int DecimalPlaces = Resolutions[getRangeClass(range)].DecimalPlaces[(int)unit];
            return (float)Math.Pow(10, -DecimalPlaces);
        }
        public static int getDecimalPlaces(ePressureUnits unit, double range)
        {
            return Resolutions[getRangeClass(range)].DecimalPlaces[(int)unit];
        }
        public static float getResolution(ePressureUnits unit, int rangeClass)
        {
            int DecimalPlaces = Resolutions[rangeClass].DecimalPlaces[(int)unit];
            return (float)Math.Pow(10, -DecimalPlaces);
        }
        public static int getDecimalPlaces(ePressureUnits unit, int rangeClass)
        {
            return Resolutions[rangeClass].DecimalPlaces[(int)unit];
        }
        /// <summary>
        /// Multiplier from Pa into unit. For kPa it is 100E3 / 100E6 = 0.001.
        /// </summary>
        public static double convertPressureUnit(ePressureUnits unit)
        {
            return (double)(pressureUnitsFactors[(int)unit] / pressureUnitsFactors[0]);
        }
        /// <summary>
        /// With fix true, the converted value and the step for the range are passed to
        /// cMathFunctions.fixValue. Otherwise this is a plain multiply.
        /// </summary>
        public static double convertPressureUnit(double fValue, ePressureUnits unit, float range, bool fix)
        {
            if (!fix)
                return fValue * convertPressureUnit(unit);
            else
                return cMathFunctions.fixValue(fValue * convertPressureUnit(unit), (double)getResolution(unit, range));
        }
        public static double convertPressureUnit(double fValue, ePressureUnits unit, int rangeClass, bool fix)
        {
            if (!fix)
                return fValue * convertPressureUnit(unit);
            else
                return cMathFunctions.fixValue(fValue * convertPressureUnit(unit), (double)getResolution(unit, rangeClass));
        }
        public static double convertPressureUnit(double fValue, ePressureUnits unit)
        {
            return fValue * convertPressureUnit(unit);
        }
        public static List<string> getUnitsNames()
        {
            return pressureUnitNames.ToList<string>();
        }
        public static int count()
        {
            return pressureUnitNames.Count<string>();
        }

        /// <summary>
        /// The width is the integer digits of Range, plus the decimals, plus one. Range 100000 in
        /// kPa selects class 1 with 2 places, giving "{0,9:F2}", so 101.3 prints as "   101.30".
        /// </summary>
        public static string GetPressureString(double pressure, ePressureUnits Unit, double Range, bool PrintUnit)
        {
            int DecimalPlaces = getDecimalPlaces(Unit, Range);
            string UnitName = getUnitName(Unit);
            string sRange = Range.ToString("0");
            pressure = cMathFunctions.fixValue(pressure, Math.Pow(10, -DecimalPlaces));
            string formatString = "{0," + ((sRange.Length) + (DecimalPlaces) + 1).ToString("0") + ":F" + DecimalPlaces.ToString("0") + "}";
            if (PrintUnit)
                return string.Format(formatString, pressure) + " " + UnitName;
            else
                return string.Format(formatString, pressure);

        }

        /// <summary>
        /// Range arrives as a float here and is widened for the class lookup. The extra places
        /// widen both the rounding step and the field.
        /// </summary>
        public static string GetPressureString(double pressure, ePressureUnits Unit, float Range, bool PrintUnit, int AditionalDecimalPlaces)
        {
            int DecimalPlaces = getDecimalPlaces(Unit, Range) + AditionalDecimalPlaces;
            string UnitName = getUnitName(Unit);
            string sRange = Range.ToString("0");
            pressure = (double)cMathFunctions.fixValue(pressure, Math.Pow(10, -DecimalPlaces));
            string formatString = "{0," + ((sRange.Length) + (DecimalPlaces) + 1).ToString("0") + ":F" + DecimalPlaces.ToString("0") + "}";
            if (PrintUnit)
                return string.Format(formatString, pressure) + " " + UnitName;
            else
                return string.Format(formatString, pressure);

        }

        /// <summary>
        /// Converts through Pa. For example, 1 bar / 1E-5 = 100000 Pa, and 100000 times 0.001 gives
        /// 100 kPa.
        /// </summary>
        public static double Convert(double fromValue, ePressureUnits fromUnit, ePressureUnits toUnit)
        {
            return fromValue / convertPressureUnit(fromUnit) * convertPressureUnit(toUnit);
        }
    }
}
