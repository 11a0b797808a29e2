/*
 * Interfaces for unit handling keyed by an enum. Resolution maps give the display step and the
 * decimal places for each unit. Converters go through a base unit: to it, from it, or between two
 * units.
 */
using System;

namespace FCManometer
{
    public interface IUnitResolutionMap<UnitType>
        where UnitType : Enum
    {
        double GetResolution(UnitType unit);
        int GetDecimalPlaces(UnitType unit);
        IUnitResolution<UnitType> GetUnitResolution(UnitType unit);
    }
    public interface IUnitResolution<UnitType> : IResolution
        where UnitType : Enum
    {
        UnitType Unit { get; }
    }
    public interface IResolution 
    {
        eResolutionIncrementSize IncrementSize { get; }
        int DecimalPlaces { get; }
        double Resolution { get; }
    }
    public interface IUnitsConverter<UnitType> 
    {
        double ConvertFromBase(double valueInBaseUnit, UnitType desiredUnit);
        double ConvertToBase(double valueInUnit, UnitType valueUnit);
        double Convert(double sourceValue, UnitType sourceUnit ,UnitType desiredUnit);
        string UnitName(UnitType unit);
    }

    public interface IUnitConvertion<UnitType>
    {
        double ConvertFromBase(double value);
        double ConvertToBase(double value);
        string GetUnitName();
        UnitType GetUnit();
        UnitType Unit { get; }
        string Name { get; }
    }

    /// <summary>
    /// The three increment sizes reported by IResolution.IncrementSize.
    /// </summary>
    public enum eResolutionIncrementSize { e1, e2, e5 };
    public enum eTimeUnit { eMS,eSEC, eMINUTES, eHOURS }
}
