/*
 * Pairs a number with an enum unit and a resolution, and formats it for display by truncating it
 * to the resolution step and printing a fixed number of decimals. A static table gives the
 * multiplier for each increment size.
 */
using System;
using System.Collections.Generic;

namespace FCManometer
{
    public static class ResolutionIncrements
    {
        /// <summary>
        /// Only e1, e2 and e5 are present, with factors 1, 2 and 5, and an indexer lookup with any
        /// key not in this table throws KeyNotFoundException.
        /// </summary>
        public static readonly IDictionary<eResolutionIncrementSize, double> Sizes = new Dictionary<eResolutionIncrementSize, double>
    {
        { eResolutionIncrementSize.e1, 1 },
        { eResolutionIncrementSize.e2, 2 },
        { eResolutionIncrementSize.e5, 5}
    };

    }

    public class MeasuredValue<UnitType> where UnitType : Enum
    {
        private double _value;
        private UnitType _unit;
        private cResolution _resolution;

        public MeasuredValue(double value, UnitType unit, cResolution resolution)
        {
            _value = value;
            _unit = unit;
            // Builds a new cResolution from the argument instead of storing the caller's object.
            _resolution = new cResolution(resolution);
        }

        /// <summary>
        /// Uses value 0, the first entry Enum.GetValues returns for UnitType, and a
        /// default-constructed cResolution; an enum with no members makes GetValue(0) throw
        /// IndexOutOfRangeException.
        /// </summary>
        public MeasuredValue()
            : this(0, (UnitType)Enum.GetValues(typeof(UnitType)).GetValue(0), new cResolution())
        {

        }

        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public UnitType Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                _unit = value;
            }
        }

        public cResolution Resolution
        {
            get
            {
                return _resolution;
            }
            set
            {
                // Unlike the constructor, the setter stores the given object itself.
                _resolution = value;
            }
        }

        public String ValueString
        {
            get 
            {
                int Decimais = Resolution.DecimalPlaces;

                // A negative decimal count is clamped to 0, so the format string is at least "N0".
                if (Decimais < 0)
                {
                    Decimais = 0;
                }

                // fix truncates toward zero instead of rounding. With Value 1.2345, resolution
                // 0.01 and 2 decimals: 1.2345 / 0.01 = 123.45, which truncates to 123, giving
                // 1.23, which prints as "1.23" with the current culture's separators.
                return cFixedNumber.fix(Value, Resolution.Resolution).ToString(String.Format("N{0}", Decimais));
            }
        }
    }
}
