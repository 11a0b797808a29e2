using DorsaTra;
using FCManometer;
using QuadraticInterpolation;
using Xunit;

namespace DorsaTra.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void MeasuredValuesTruncateRoundWithHysteresisAndConvertTime()
        {
            var v = new MeasuredValue<eTimeUnit>(1.239, eTimeUnit.eSEC, new cResolution(2, eResolutionIncrementSize.e1));
            Assert.Equal((1.23).ToString("N2"), v.ValueString);
            var f = new cFixedNumber(1.0);
            Assert.Equal(3.0, f.set(2.8));
            Assert.Equal(3.0, f.set(2.3));
            Assert.Equal(2.0, f.set(2.2));
            var t = new cTime { Unit = eTimeUnit.eMINUTES };
            t.Value = 90000;
            Assert.Equal(1.5, t.Value, 9);
            Assert.Equal("min", t.UnitName);
            t.InputUnit = eTimeUnit.eHOURS;
            t.Value = 0.5;
            Assert.Equal(30.0, new cTime(t).Value, 9);
            Assert.Equal(2.0 / 60, TimeUnitConverter.convert(2, eTimeUnit.eMINUTES, eTimeUnit.eHOURS), 9);
        }

        [Fact]
        public void PressureUnitConvertsThroughPascalAndFormats()
        {
            Assert.Equal(1.0, cPressureUnit.Convert(100000, ePressureUnits.ePUNIT_PA, ePressureUnits.ePUNIT_BAR), 6);
            Assert.Equal("1.0000 bar", cPressureUnit.GetPressureString(1.0, ePressureUnits.ePUNIT_BAR, 50000.0, true).Trim());
        }

        [Fact]
        public void QuadraticInterpolationPassesThroughItsPoints()
        {
            var q = new cQuadraticInterpolation();
            q.AddXY(0, 1); q.AddXY(1, 2); q.AddXY(2, 5);
            q.Solve();
            Assert.Equal(2.0, q.CalcY(1), 6);
            Assert.Equal(5.0, q.CalcY(2), 6);
        }
    }
}
