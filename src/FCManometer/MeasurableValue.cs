using System;

namespace FCManometer
{
    /// <summary>
    /// Decimal places plus last-digit step: 2 places with e5 gives a resolution of 0.05. The
    /// default, 3 places in steps of 1, matches cFixedNumber's default resolution of 0.001.
    /// </summary>
    public class cResolution : IResolution
    {
        public cResolution()
            : this(3, eResolutionIncrementSize.e1)
        {
        }

        public cResolution(int decimalPlaces, eResolutionIncrementSize incrementSize)
        {
            DecimalPlaces = decimalPlaces;
            IncrementSize = incrementSize;
        }

        public cResolution(IResolution resolution)
            : this(resolution.DecimalPlaces, resolution.IncrementSize)
        {
        }

        public eResolutionIncrementSize IncrementSize { get; }

        public int DecimalPlaces { get; }

        public double Resolution
        {
            get { return ResolutionIncrements.Sizes[IncrementSize] * Math.Pow(10, -DecimalPlaces); }
        }
    }

    /// <summary>
    /// The resolution of one unit, an entry of a unit resolution map.
    /// </summary>
    public class UnitResolution<UnitType> : cResolution, IUnitResolution<UnitType>
        where UnitType : Enum
    {
        public UnitResolution(UnitType unit, int decimalPlaces, eResolutionIncrementSize incrementSize)
            : base(decimalPlaces, incrementSize)
        {
            Unit = unit;
        }

        public UnitType Unit { get; }
    }

    /// <summary>
    /// One unit of a converter: its name and the two functions from the base unit to this unit
    /// and back.
    /// </summary>
    public class UnitConvertion<UnitType> : IUnitConvertion<UnitType>
    {
        private readonly Func<string> name;
        private readonly Func<double, double> fromBase;
        private readonly Func<double, double> toBase;

        public UnitConvertion(UnitType unit, Func<string> name, Func<double, double> fromBase, Func<double, double> toBase)
        {
            Unit = unit;
            this.name = name;
            this.fromBase = fromBase;
            this.toBase = toBase;
        }

        public UnitType Unit { get; }

        public string Name
        {
            get { return name(); }
        }

        public double ConvertFromBase(double value)
        {
            return fromBase(value);
        }

        public double ConvertToBase(double value)
        {
            return toBase(value);
        }

        public string GetUnitName()
        {
            return Name;
        }

        public UnitType GetUnit()
        {
            return Unit;
        }
    }

    /// <summary>
    /// A value written in InputUnit and read in Unit. It is kept in the converter's base unit, so
    /// changing either unit afterwards changes only how it is read or written next.
    /// </summary>
    public class MeasurableValue<UnitType> where UnitType : Enum
    {
        private readonly IUnitResolutionMap<UnitType> resolutionMap;
        private readonly IUnitsConverter<UnitType> converter;
        private double baseValue;

        public MeasurableValue(IUnitResolutionMap<UnitType> ResolutionMap, IUnitsConverter<UnitType> UnitConverter, UnitType InputUnit, UnitType OutputUnit)
        {
            resolutionMap = ResolutionMap;
            converter = UnitConverter;
            this.InputUnit = InputUnit;
            Unit = OutputUnit;
        }

        public MeasurableValue(MeasurableValue<UnitType> value)
            : this(value.resolutionMap, value.converter, value.InputUnit, value.Unit)
        {
            baseValue = value.baseValue;
        }

        public UnitType InputUnit { get; set; }

        public UnitType Unit { get; set; }

        public double Value
        {
            get { return converter.ConvertFromBase(baseValue, Unit); }
            set { baseValue = converter.ConvertToBase(value, InputUnit); }
        }

        public string UnitName
        {
            get { return converter.UnitName(Unit); }
        }
    }
}
