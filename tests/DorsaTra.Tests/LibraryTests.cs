/*
 * Checks helper libraries in isolation against hand-computed results: measured-value rounding,
 * time, temperature, flow and pressure units, and the byte converter and struct serializer. It
 * also covers linear and quadratic interpolation, signal statistics and sensors, WinForms binding
 * parsers, and the data-copy and binding-list helpers. Private curve structs are reached through
 * reflection. The binding-parser test closes the MessageBoxes it triggers with a timer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DorsaTra;
using FCManometer;
using LandaTra;
using LinearInterpolation;
using OBMETIA.Tools;
using QuadraticInterpolation;
using Tex.MathFunctions;
using Xunit;

namespace DorsaTra.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void MeasuredValuesTruncateRoundWithHysteresisAndConvertTime()
        {
            // Two decimals truncate 1.239 to 1.23 rather than rounding up to 1.24.
            var v = new MeasuredValue<eTimeUnit>(1.239, eTimeUnit.eSEC, new cResolution(2, eResolutionIncrementSize.e1));
            Assert.Equal((1.23).ToString("N2"), v.ValueString);
            var f = new cFixedNumber(1.0);
            // Step 1.0 with hysteresis: 2.8 gives 3.0, and 2.3 still gives 3.0 where plain
            // rounding gives 2.0. Only 2.2 drops to 2.0.
            Assert.Equal(3.0, f.set(2.8));
            Assert.Equal(3.0, f.set(2.3));
            Assert.Equal(2.0, f.set(2.2));
            var t = new cTime { Unit = eTimeUnit.eMINUTES };
            // Unit minutes and an input of 90000 read back as 1.5, so the default input unit is
            // milliseconds: 90000 ms = 90 s = 1.5 min.
            t.Value = 90000;
            Assert.Equal(1.5, t.Value, 9);
            Assert.Equal("min", t.UnitName);
            t.InputUnit = eTimeUnit.eHOURS;
            // 0.5 in InputUnit hours is 30 min, and the copy constructor keeps that value.
            t.Value = 0.5;
            Assert.Equal(30.0, new cTime(t).Value, 9);
            Assert.Equal(2.0 / 60, TimeUnitConverter.convert(2, eTimeUnit.eMINUTES, eTimeUnit.eHOURS), 9);
        }

        [Fact]
        public void TemperatureUnitNamesFormatsAndFixValueRounds()
        {
            Assert.Equal("°C", cTemperatureUnit.getUnitName(eTemperatureUnits.eCELCIUS));
            // With the unit flag, 25.374 formats to two decimals plus " °C". Without it, and with
            // the extra argument 1, it formats to three decimals and no unit.
            Assert.Equal(" " + (25.37).ToString("F2") + " °C", cTemperatureUnit.GetTemperatureString(25.374f, eTemperatureUnits.eCELCIUS, 100, true));
            Assert.Equal(" " + (25.374).ToString("F3"), cTemperatureUnit.GetTemperatureString(25.374f, eTemperatureUnits.eCELCIUS, 100, false, 1));
            // fixValue rounds to the nearest step, so -1.26 gives -1.3. -1.25 lies halfway and
            // goes away from zero to -1.5. Step 0 returns the value unchanged.
            Assert.Equal(-1.3, cMathFunctions.fixValue(-1.26, 0.1), 9);
            Assert.Equal(-1.5f, cMathFunctions.fixValue(-1.25f, 0.5f));
            Assert.Equal(1.26, cMathFunctions.fixValue(1.26, 0), 9);
        }

        [Fact]
        public void BitConverterChainsOffsetsAndSerializerRoundTripsCurves()
        {
            var buf = new[] { ObmetiaBitConverter.GetBytes(true), ObmetiaBitConverter.GetBytes('Z'), ObmetiaBitConverter.GetBytes(1.5f),
                ObmetiaBitConverter.GetBytes(-7), ObmetiaBitConverter.GetBytes((ushort)65535), ObmetiaBitConverter.GetBytes(2.25) }.SelectMany(b => b).ToArray();
            // Each FromBytes returns the number of bytes it read, so adding them moves n to the
            // next value and it ends at buf.Length.
            int n = ObmetiaBitConverter.FromBytes(buf, 0, out bool b0);
            n += ObmetiaBitConverter.FromBytes(buf, n, out char c);
            n += ObmetiaBitConverter.FromBytes(buf, n, out float f);
            n += ObmetiaBitConverter.FromBytes(buf, n, out int i);
            n += ObmetiaBitConverter.FromBytes(buf, n, out ushort u);
            n += ObmetiaBitConverter.FromBytes(buf, n, out double d);
            Assert.Equal((buf.Length, true, 'Z', 1.5f, -7, (ushort)65535, 2.25), (n, b0, c, f, i, u, d));
            Assert.Equal(BitConverter.IsLittleEndian, ObmetiaBitConverter.IsLittleEndian);

            // cREPiTEXNet's quadratic curve struct serialises to 16 bytes and cMTD's curve struct
            // to 12. Both are non-public nested types, so their fields are set by reflection.
            foreach (var (owner, size) in new[] { (typeof(cREPiTEXNet), 16), (typeof(cMTD), 12) })
            {
                Type t = owner.GetNestedType(size == 16 ? "tInterpolQuadraticCurve" : "tInterpolCurve", BindingFlags.NonPublic);
                object curve = Activator.CreateInstance(t);
                t.GetField("coefA").SetValue(curve, 1.5f);
                t.GetField("begin").SetValue(curve, -300);
                var bytes = (byte[])Serializer("Serialize", t, curve);
                Assert.Equal(size, bytes.Length);
                object back = Serializer("Deserialize", t, bytes);
                Assert.Equal((1.5f, -300), ((float)t.GetField("coefA").GetValue(back), (int)t.GetField("begin").GetValue(back)));
                // longer has one extra byte in front. Deserialize at offset 1 reads the original
                // struct, while the call without an offset must throw IndexOutOfRangeException,
                // which MethodInfo.Invoke wraps in TargetInvocationException.
                var longer = new byte[] { 9 }.Concat(bytes).ToArray();
                Assert.Equal(-300, (int)t.GetField("begin").GetValue(Serializer("Deserialize", t, longer, 1)));
                var ex = Assert.Throws<TargetInvocationException>(() => Serializer("Deserialize", t, longer));
                Assert.IsType<IndexOutOfRangeException>(ex.InnerException);
            }
        }

        static object Serializer(string name, Type t, params object[] args)
        {
            // Picks the first public cSerializer method with this name and argument count, makes
            // it generic over t and calls it statically; the argument count alone selects the
            // Deserialize overload.
            return typeof(cSerializer).GetMethods().First(m => m.Name == name && m.GetParameters().Length == args.Length).MakeGenericMethod(t).Invoke(null, args);
        }

        [Fact]
        public void LinearInterpolationSortsSolvesAndExtendsEndLines()
        {
            var l = new cLinearInterpolation();
            // Points are added out of order. Sorted by x they give two lines: y = 2x from (1,2) to
            // (3,6), and y = 9 - x from (3,6) to (5,4).
            l.AddXY(5, 4); l.AddXY(1, 2); l.AddXY(3, 6);
            Assert.Equal(2, l.Solve().Count);
            Assert.Equal(4.0, l.CalcY(2), 9);
            Assert.Equal(5.0, l.CalcY(4), 9);
            // Outside the points the end lines extend: x = 0 gives 0 on the first line, and x = 6
            // gives 3 on the last.
            Assert.Equal(0.0, l.CalcY(0), 9);
            Assert.Equal(3.0, cLinearInterpolation.CalcY(6, l.Parts), 9);
        }

        [Fact]
        public void SignalStatisticsFilterWindowRateAndSensorStability()
        {
            var s = new cSignalStatistics(2, 0.5, 1);
            // Traced with 2 as the window and 0.5 as the filter factor: the filtered values are
            // 10, 15 and 17.5. The window keeps 15 and 17.5, giving average 16.25, max 17.5, min
            // 15 and variance (1.25² + 1.25²) / (2 - 1) = 3.125.
            s.Add(10); s.Add(20); s.Add(20);
            Assert.Equal((17.5, 16.25, 17.5, 15.0, 3.125), (s.FilteredValue, s.Average, s.Max, s.Min, s.Variance));

            var r = new cSignalStatistics(3, 0.5, 0);
            r.Add(0); Thread.Sleep(100); r.Add(1); Thread.Sleep(100); r.Add(2);
            // The wide range leaves room for the timing of Thread.Sleep.
            Assert.InRange(r.Rate, 1.0, 6.0);

            var p = new cPressureSensor();
            // Feeds up to 100 samples of 100, 10 ms apart, until the sensor is stable; a single
            // jump to 200 then breaks stability.
            for (int k = 0; k < 100 && !p.Stable; k++) { p.ProcessPressure(100); Thread.Sleep(10); }
            Assert.True(p.Stable);
            p.ProcessPressure(200);
            Assert.False(p.Stable);
            Assert.Equal(200f, p.UnfilteredPressure);
            // Pressure is the statistics average, while UnfilteredPressure is the last raw input.
            Assert.Equal((float)p.SignalStatistics.Average, p.Pressure);

            var t = new cTemperatureSensor();
            t.ProcessTemperature(25); t.ProcessTemperature(27);
            Assert.Equal(27f, t.UnfilteredTemperature);
            Assert.Equal((float)t.SignalStatistics.Average, t.Temperature);
            // The second sample of 27 pulls the average only part of the way from 25, so it stays
            // below 26.
            Assert.InRange(t.Temperature, 25.01f, 26f);
        }

        [Fact]
        public void BindingParserConvertsUnitsPercentagesAndI2CAddresses()
        {
            var e = new ConvertEventArgs((1.5).ToString(), typeof(double));
            cTEXBindingParser.ParseUnitToPA(null, e, ePressureUnits.ePUNIT_KPA);
            // 1.5 kPa parses to 1500 Pa and formats back to 1.500.
            Assert.Equal(1500.0, (double)e.Value, 6);
            e = new ConvertEventArgs(1500.0, typeof(string));
            cTEXBindingParser.FormatPaToUnit(null, e, ePressureUnits.ePUNIT_KPA);
            Assert.Equal((1.5).ToString("F3"), ((string)e.Value).Trim());
            e = new ConvertEventArgs("50", typeof(float));
            cTEXBindingParser.ParseValueToPercentage(null, e);
            // "50" parses to 0.5, and 0.5 formats back as 50.000.
            Assert.Equal(0.5f, e.Value);
            e = new ConvertEventArgs(0.5f, typeof(string));
            cTEXBindingParser.FormatPercentageToValue(null, e);
            Assert.Equal((50.0).ToString("0.000"), e.Value);
            e = new ConvertEventArgs((byte)10, typeof(string));
            cTEXBindingParser.FormaI2CAddress(null, e);
            Assert.Equal("0x0A", e.Value);

            // Bad addresses raise a MessageBox; the timer closes it so the test goes on.
            var closer = new System.Windows.Forms.Timer { Interval = 100 };
            // A WinForms timer ticks through the message loop, which a modal MessageBox keeps
            // running, so every 100 ms each open modal form is closed.
            closer.Tick += (o, a) => { foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList()) f.Close(); };
            closer.Start();
            // Hex and decimal addresses up to 127 parse. 0x80 (128) and 200 fall back to the
            // default 0x20, and unparsable text leaves the string in Value.
            foreach (var (text, expected) in new[] { ("0x7F", (object)(byte)127), ("100", (byte)100), ("0x80", (byte)0x20), ("200", (byte)0x20), ("0xZZ", "0xZZ") })
            {
                e = new ConvertEventArgs(text, typeof(byte));
                cTEXBindingParser.ParseI2Address(null, e, 0x20);
                Assert.Equal(expected, e.Value);
            }
            closer.Dispose();
        }

        /// <summary>
        /// Test type for the copy helpers: A is a plain property, B is marked SkipProperty, and C
        /// is a public field.
        /// </summary>
        class Copied
        {
            public int A { get; set; }
            [SkipProperty] public int B { get; set; }
            public string C;
        }

        [Fact]
        public void DataCopySkipsMarkedMembersAndBindingListCopies()
        {
            var target = new Copied { A = 1, B = 2, C = "x" };
            cDataCopy.CopyAllTo(new Copied { A = 10, B = 20, C = "y" }, target);
            // A and the field C copy over, while B keeps its target value 2.
            Assert.Equal((10, 2, "y"), (target.A, target.B, target.C));

            var src = new SafeBindingList<string> { "a", "b" };
            var dst = new SafeBindingList<string> { "z" };
            // CopyTo replaces the destination's items, and copying a list onto itself leaves its
            // items in place.
            src.CopyTo(dst);
            src.CopyTo(src);
            Assert.Equal(new[] { "a", "b" }, dst);
            Assert.Equal(new[] { "a", "b" }, src);
        }

        [Fact]
        public void BindingListReportsItemsSuppliedByAddingNewHandler()
        {
            var list = new SafeBindingList<Copied>();
            int added = 0;
            list.ListChanged += (o, e) => { if (e.ListChangedType == ListChangedType.ItemAdded) added++; };
            list.AddingNew += (o, e) => e.NewObject = new Copied { A = 5 };
            // AddNew uses the object supplied by AddingNew and raises exactly one ItemAdded.
            list.AddNew();
            Assert.Equal((1, 5), (added, list[0].A));
        }

        [Fact]
        public void PressureUnitConvertsThroughPascalAndFormats()
        {
            // 100000 Pa is 1 bar, and formatting gives four decimals and the unit name.
            Assert.Equal(1.0, cPressureUnit.Convert(100000, ePressureUnits.ePUNIT_PA, ePressureUnits.ePUNIT_BAR), 6);
            Assert.Equal("1.0000 bar", cPressureUnit.GetPressureString(1.0, ePressureUnits.ePUNIT_BAR, 50000.0, true).Trim());
        }

        [Fact]
        public void QuadraticInterpolationPassesThroughItsPoints()
        {
            var q = new cQuadraticInterpolation();
            // The points lie on y = x² + 1, so the fit passes through them exactly: 2 at x = 1 and
            // 5 at x = 2.
            q.AddXY(0, 1); q.AddXY(1, 2); q.AddXY(2, 5);
            q.Solve();
            Assert.Equal(2.0, q.CalcY(1), 6);
            Assert.Equal(5.0, q.CalcY(2), 6);
        }
    }
}
