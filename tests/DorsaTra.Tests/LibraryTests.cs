using DorsaTra;
using QuadraticInterpolation;
using Xunit;

namespace DorsaTra.Tests
{
    public class LibraryTests
    {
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
