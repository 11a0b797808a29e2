/*
 * Converts times between milliseconds, seconds, minutes and hours, always passing through
 * milliseconds as the base unit, and supplies the display precision for each unit.
 * TimeUnitConverter keeps one static table of UnitConvertion entries, each holding a short label,
 * a function that divides by the unit's length in ms and one that multiplies by it. Its instance
 * methods forward to the static ones, so callers can use the same table directly or through
 * IUnitsConverter. TimeUnitResolutionMap holds a static table of decimal places and increment size
 * per unit. cTime hands a map and a converter to MeasurableValue, filling in whichever the caller
 * omits, with ms as the default input and output unit.
 */
using System;
using System.Collections.Generic;

namespace FCManometer
{
    public class TimeUnitConverter : IUnitsConverter<eTimeUnit>
    {
        /// <summary>
        /// Each entry pairs a label with a lambda dividing by the unit's length in milliseconds and
        /// one multiplying by it. For eMINUTES, 90000 / 60000 gives 1.5 and 1.5 * 60000 gives 90000
        /// again; for eMS both factors are 1.0, so values pass through unchanged.
        /// </summary>
        public static readonly IDictionary<eTimeUnit, IUnitConvertion<eTimeUnit>> TimeUnits = new Dictionary<eTimeUnit, IUnitConvertion<eTimeUnit>>
    {
        { 
            eTimeUnit.eMS, 
            new UnitConvertion<eTimeUnit>( 
                eTimeUnit.eMS, 
                ()=>{ return "ms"; }, 
                (double value) => { return value /
                        1.0
                         ; },                                         
                (double value) => { return value *
                        1.0
                        ; })
        },
        {
            eTimeUnit.eSEC, 
            new UnitConvertion<eTimeUnit>( 
                eTimeUnit.eSEC, 
                ()=>{ return "s"; }, 
                (double value) => { return value /
                        1000.0
                        ; }, 
                (double value) => { return value *
                        1000.0
                        ; })
        },
        {
            eTimeUnit.eMINUTES, 
            new UnitConvertion<eTimeUnit>( 
                eTimeUnit.eMINUTES, 
                ()=>{ return "min"; }, 
                (double value) => { return value /
                        60000.0
                        ; }, 
                (double value) => { return value *
                        60000.0
                        ; })
        },
        {
            eTimeUnit.eHOURS, 
            new UnitConvertion<eTimeUnit>( 
                eTimeUnit.eHOURS, 
                ()=>{ return "hr"; }, 
                (double value) => { return value /
                        3600000.0
                        ; }, 
                (double value) => { return value *
                        3600000.0
                        ; })
        },
    };


        /// <summary>
        /// Looks up desiredUnit and applies its ConvertFromBase to a millisecond value; a unit not
        /// in TimeUnits throws KeyNotFoundException.
        /// </summary>
        public static double convertMsToUnit(double valueInPa, eTimeUnit desiredUnit)
        {
            return TimeUnits[desiredUnit].ConvertFromBase(valueInPa);
        }


        /// <summary>
        /// Applies the source unit's ConvertToBase, turning a value in that unit into milliseconds,
        /// for example 2.5 s into 2500 ms.
        /// </summary>
        public static double convertUnitToMs(double valueInUnit, eTimeUnit valueUnit)
        {
            return TimeUnits[valueUnit].ConvertToBase(valueInUnit);
        }

        /// <summary>
        /// Converts in two steps through milliseconds: 2 hr becomes 7,200,000 ms, which becomes 120
        /// min.
        /// </summary>
        public static double convert(double sourceValue, eTimeUnit sourceUnit, eTimeUnit desiredUnit)
        {
            return convertMsToUnit(convertUnitToMs(sourceValue, sourceUnit), desiredUnit);
        }

        /// <summary>
        /// Returns the table's short label, for example "min" for eMINUTES.
        /// </summary>
        public static String getUnitString(eTimeUnit unit)
        {
            return TimeUnits[unit].Name;
        }


        /// <summary>
        /// These instance members only forward to the static methods, so code holding an
        /// IUnitsConverter&lt;eTimeUnit&gt; gets the same results as static callers.
        /// </summary>
        public double ConvertFromBase(double valueInBaseUnit, eTimeUnit desiredUnit)
        {
            return convertMsToUnit(valueInBaseUnit, desiredUnit);
        }

        public double ConvertToBase(double valueInUnit, eTimeUnit valueUnit)
        {
            return convertUnitToMs(valueInUnit, valueUnit);
        }

        public double Convert(double sourceValue, eTimeUnit sourceUnit, eTimeUnit desiredUnit)
        {
            return convert(sourceValue, sourceUnit, desiredUnit);
        }

        /// <summary>
        /// Reads the same label as getUnitString.
        /// </summary>
        public String UnitName(eTimeUnit unit)
        {
            return TimeUnits[unit].Name;
        }
    }

    public class TimeUnitResolutionMap : IUnitResolutionMap<eTimeUnit>
    {
        /// <summary>
        /// Each entry gives a unit's decimal places and increment size. Seconds show 3 decimals, so
        /// a 1 ms step appears as 0.001 s; minutes and hours show 2, and milliseconds show none.
        /// </summary>
        public static readonly IDictionary<eTimeUnit, UnitResolution<eTimeUnit>> TimeUnits = new Dictionary<eTimeUnit, UnitResolution<eTimeUnit>>
    {
        { eTimeUnit.eMS, new UnitResolution<eTimeUnit>( eTimeUnit.eMS, 0, eResolutionIncrementSize.e1)},
        { eTimeUnit.eSEC, new UnitResolution<eTimeUnit>( eTimeUnit.eSEC, 3, eResolutionIncrementSize.e1)},
        { eTimeUnit.eMINUTES, new UnitResolution<eTimeUnit>( eTimeUnit.eMINUTES, 2, eResolutionIncrementSize.e1)},
        { eTimeUnit.eHOURS, new UnitResolution<eTimeUnit>( eTimeUnit.eHOURS, 2, eResolutionIncrementSize.e1)},        
    };
        /// <summary>
        /// Any unit missing from the table throws KeyNotFoundException here and in the two lookups
        /// below.
        /// </summary>
        public int GetDecimalPlaces(eTimeUnit unit)
        {
            return TimeUnits[unit].DecimalPlaces;
        }

        public double GetResolution(eTimeUnit unit)
        {
            return TimeUnits[unit].Resolution;
        }

        public IUnitResolution<eTimeUnit> GetUnitResolution(eTimeUnit unit)
        {
            return TimeUnits[unit];
        }
    }

    public class cTime : MeasurableValue<eTimeUnit>
    {
        /// <summary>
        /// Copying is left entirely to MeasurableValue's copy constructor.
        /// </summary>
        public cTime(cTime time)
            : base(time)
        {
        }

        /// <summary>
        /// Uses the time resolution table and the time converter, with ms as both the input and
        /// output unit.
        /// </summary>
        public cTime()
            : base(new TimeUnitResolutionMap(),
                   new TimeUnitConverter(),
                   eTimeUnit.eMS,
                   eTimeUnit.eMS)
        {
        }

        /// <summary>
        /// Each of the next overloads replaces the map, the converter or both, and still uses ms
        /// for input and output.
        /// </summary>
        public cTime(IUnitResolutionMap<eTimeUnit> UnitResolutionMap)
            : base(UnitResolutionMap,
                   new TimeUnitConverter(),
                   eTimeUnit.eMS,
                   eTimeUnit.eMS)
        {
        }

        public cTime(IUnitsConverter<eTimeUnit> UnitConverter)
       : base(new TimeUnitResolutionMap(),
              UnitConverter,
              eTimeUnit.eMS,
              eTimeUnit.eMS)
        {

        }


        public cTime(IUnitResolutionMap<eTimeUnit> UnitResolutionMap, IUnitsConverter<eTimeUnit> UnitConverter)
        : base(UnitResolutionMap,
               UnitConverter,
               eTimeUnit.eMS,
               eTimeUnit.eMS)
        {
        }

        /// <summary>
        /// Only this overload lets the caller choose input and output units other than ms.
        /// </summary>
        public cTime(IUnitResolutionMap<eTimeUnit> ResolutionMap, IUnitsConverter<eTimeUnit> UnitConverter, eTimeUnit InputUnit, eTimeUnit OutputUnit)
        : base(ResolutionMap, UnitConverter, InputUnit, OutputUnit)
        {

        }

    }

}
