/*
 * Names, decimal places and display strings for temperature, with a single unit, °C, shown with 2
 * decimal places. The name and decimal tables are indexed by the integer value of
 * eTemperatureUnits and must stay the same length. Unlike pressure and flow, the decimal places do
 * not depend on range; Range only sets the field width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tex.MathFunctions;

namespace DorsaTra
{
    class cTemperatureUnit
    {

        static string[] temperatureUnitNames =
        {
            "°C",
        };

        static int[] temperatureUnitDecimalPlaces =
        {
            2,
        };

        public static string getUnitName(eTemperatureUnits unit)
        {
            return temperatureUnitNames[(int)unit];
        }
        public static float getResolution(eTemperatureUnits unit)
        {
            int DecimalPlaces = temperatureUnitDecimalPlaces[(int)unit];
            return (float)Math.Pow(10, -DecimalPlaces);
        }
        /// <summary>
        /// Returns a new list on each call.
        /// </summary>
        public static List<string> getUnitsNames()
        {
            return temperatureUnitNames.ToList<string>();
        }
        private int count()
        {
            return temperatureUnitNames.Count<string>();
        }

        /// <summary>
        /// The width is the integer digits of Range, plus the decimals, plus one. Range 100 gives
        /// "{0,6:F2}", so 23.4 prints as " 23.40".
        /// </summary>
        public static string GetTemperatureString(float temperature, eTemperatureUnits Unit, float Range, bool PrintUnit)
        {
            int DecimalPlaces = temperatureUnitDecimalPlaces[(int)Unit];
            string UnitName = getUnitName(Unit);
            string sRange = Range.ToString("0");
            temperature = cMathFunctions.fixValue(temperature, (float)Math.Pow(10, -DecimalPlaces));
            string formatString = "{0," + ((sRange.Length) + (DecimalPlaces) + 1).ToString("0") + ":F" + DecimalPlaces.ToString("0") + "}";
            if (PrintUnit)
                return string.Format(formatString, temperature) + " " + UnitName;
            else
                return string.Format(formatString, temperature);

        }

        /// <summary>
        /// The extra places apply to both the fixValue step and the format. With Range 100 and one
        /// extra place, the format becomes "{0,7:F3}".
        /// </summary>
        public static string GetTemperatureString(float temperature, eTemperatureUnits Unit, float Range, bool PrintUnit, int AditionalDecimalPlaces)
        {
            int DecimalPlaces = temperatureUnitDecimalPlaces[(int)Unit] + AditionalDecimalPlaces;
            string UnitName = getUnitName(Unit);
            string sRange = Range.ToString("0");
            temperature = (float)cMathFunctions.fixValue(temperature, (float)Math.Pow(10, -DecimalPlaces));
            string formatString = "{0," + ((sRange.Length) + (DecimalPlaces) + 1).ToString("0") + ":F" + DecimalPlaces.ToString("0") + "}";
            if (PrintUnit)
                return string.Format(formatString, temperature) + " " + UnitName;
            else
                return string.Format(formatString, temperature);

        }

        /// <summary>
        /// Returns the value unchanged, because with a single unit there is nothing to convert.
        /// </summary>
        public static float Convert(float fromValue, eTemperatureUnits fromUnit, eTemperatureUnits toUnit)
        {
            return fromValue;
        }

        public static int getDecimalPlaces(eTemperatureUnits Unit)
        {
            return temperatureUnitDecimalPlaces[(int)Unit];
        }
    }
}
