/*
 * Tests the REPiTEXNet data side without the main window. It covers the thermal compensation
 * panel's captures and coefficients, model code decoding, the adapter and driver over socat ptys
 * 50-54 against REPiTEXNetStandIn, and saving and loading data files with backups. The last two
 * tests check that auto-detection hands out each device serial to only one driver, and that a
 * device refused by special code never connects. Waits use WaitFor, which does not run the message
 * loop. Only the panel test relies on synchronous clicks and a single DoEvents.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Devices;
using LandaTra;
using QuadraticInterpolation;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static DorsaTra.Tests.PtyPair;

namespace DorsaTra.Tests
{
	public class REPiTEXNetDataTests
	{
		/// <summary>
		/// Searches the whole control tree for the name. Single throws unless exactly one control
		/// matches, and the cast throws if it is not a Button.
		/// </summary>
		static void Click(Control root, string name) => ((Button)root.Controls.Find(name, true).Single()).PerformClick();

		[Fact]
		public void ThermalCompensationCapturesColdAndHotAndCalculatesCoefficients()
		{
			var pressure = new cPressureSensor();
			var temperature = new cTemperatureSensor();
			var props = new cThermalCompensationProperties();
			using (var form = new Form())
			{
				var ctrl = new ctrlThermalCompensation();
				ctrl.setPressureSensor(pressure);
				ctrl.setTemperatureSensor(temperature);
				ctrl.setProtperties(props);
				form.Controls.Add(ctrl);
				form.Show();
				// For each of cold and hot, a temperature, a zero pressure and a span pressure are
				// fed in turn, and each is captured by its button. Statistics are reset before
				// each reading, so each capture sees only the value just processed.
				foreach (var (suffix, t, zero, span) in new[] { ("Cold", 20f, 10f, 1010f), ("Hot", 60f, 50f, 1070f) })
				{
					temperature.ResetStatistics(); temperature.ProcessTemperature(t);
					Click(ctrl, "btnT" + suffix);
					pressure.ResetStatistics(); pressure.ProcessPressure(zero);
					Click(ctrl, "btnZero" + suffix);
					pressure.ResetStatistics(); pressure.ProcessPressure(span);
					Click(ctrl, "btnSpan" + suffix);
				}
				// button7 calculates the coefficients from the six captures. The spans 1000 and
				// 1020 are the span minus zero at each temperature.
				Click(ctrl, "button7");
				Application.DoEvents();
				Assert.Equal(new[] { 20.0, 60, 10, 50, 1010, 1070 }, new[] { props.TCold, props.THot, props.ZeroCold, props.ZeroHot, props.SpanCold, props.SpanHot });
				Assert.Equal(1.0, props.coefA, 9);                  // zero drifts 40 over 40 degrees
				Assert.Equal(0.02 / 40, props.coefB, 9);            // span 1000 -> 1020
				// The coefficient box must show coefA's default ToString text.
				Assert.Equal(props.coefA.ToString(), ctrl.Controls.Find("edtCoefA", true).Single().Text);
			}
		}

		[Fact]
		public void ModelDecodesValidCodesAndKeepsFieldsOnInvalidOnes()
		{
			var model = new cREPiTEXNetModel();
			// The parsed code yields range 2500, special code "56", TexNET, a remote sensor and
			// negative regulation.
			Assert.True(model.setModel("REPi-253-21/0056-3"));
			Assert.Equal(2500.0, model.getRange(), 9);
			Assert.Equal("56", model.getSpecialCode());
			Assert.True(model.isTexNET() && model.hasRemoteSensor() && model.hasNegativeRegulation());
			// A code without its last "-n" part is refused, as is "REPI" with a capital I. After
			// those refusals the fields decoded from the last valid code remain.
			Assert.False(model.setModel("REPi-253-21/0056"));
			Assert.False(model.setModel("REPI-100-11/0000-0"));
			Assert.True(model.isTexNET() && model.isModelValid());
			// An unknown communication digit still gives a valid model. It only clears the TexNET,
			// remote and remote-sensor flags.
			Assert.True(model.setModel("REPi-100-92/0000-2"));  // communication 9 is no known type
			Assert.Equal(1.0, model.getRange(), 9);
			Assert.False(model.isTexNET() || model.isRemote() || model.hasRemoteSensor());
			Assert.True(model.hasNegativeRegulation());
		}

		[Fact]
		public void AdapterForwardsConnectSetpointGoPauseStopAndZero()
		{
			using (var pty = new PtyPair(50))
			using (var device = new REPiTEXNetStandIn())
			{
				device.Start(pty.DevicePort);
				var driver = new cREPiTEXNet();
				var regulator = new cREPiTexNetAdapter(driver);
				regulator.setSerialPort(pty.ProgramPort);
				regulator.Connect();
				Assert.True(WaitFor(() => regulator.ConnectionStatus == eConnectionStatus.eCONNECTED));
				regulator.Setpoint = 1000f;
				// Asserted at once, with no wait: setting the adapter's Setpoint reaches the
				// device before the setter returns. The same holds for Go and Pause.
				Assert.Equal(1000f, device.Setpoint);
				regulator.Go();
				Assert.Equal(REPiTEXNetStandIn.eState.Running, device.State);
				regulator.Pause();
				Assert.Equal(REPiTEXNetStandIn.eState.Paused, device.State);
				regulator.Stop();
				// Once stopped, the unfiltered reading settles at the device's sensor offset. Zero
				// must then bring it within 0.5 of 0.
				Assert.True(WaitFor(() => Math.Abs(regulator.PressureSensor.UnfilteredPressure - device.SensorOffset) < 1f));
				regulator.Zero();
				Assert.True(WaitFor(() => Math.Abs(regulator.PressureSensor.UnfilteredPressure) < 0.5f));
				regulator.Disconnect();
			}
		}

		[Fact]
		public void DataFileSavesWithNumberedBackupsAndLoadsKeepingTheDeviceIdentity()
		{
			string dir = Path.Combine(Path.GetTempPath(), "repidt" + Guid.NewGuid().ToString("N"));
			var data = new cREPiTEXNetData { DataDirectory = dir };
			var adjust = new cPressureAdjustProcedure();
			var calibration = new cPressureCalibrationProcedure();
			var saved = new cREPiTEXNet { SerialNumber = "SN1", Model = "REPi-253-21/0000-3", PositiveAdjustOK = true };
			saved.LocalSensorProperties.ThermalCompensationProperties.coefA = 2.5;
			var toAdjust = new cREPiTEXNetToAdjust(saved);
			toAdjust.LocalSensorAdjustedPoints.Add(new cPressureAdjustedPoint(100, 100, 100, 5000, 25, 1));
			adjust.REPiTEXNetToAdjust.Add(toAdjust);
			try
			{
				// Two saves under the same serial. Afterwards SN1.repidt and the numbered backup
				// SN1_000.repidt must both exist.
				data.save(saved, "SN1", adjust, calibration);
				data.save(saved, "SN1.xml");
				Assert.True(File.Exists(Path.Combine(dir, "SN1.repidt")) && File.Exists(Path.Combine(dir, "SN1_000.repidt")));
				Assert.Equal(ePressureUnits.ePUNIT_KPA, new cDorsaTraParameters(saved).PressureUnit);

				// The target object carries a different model. Loading must restore the adjust
				// flag, the coefficients and the adjusted points, while keeping this object's own
				// model.
				var loaded = new cREPiTEXNet { SerialNumber = "SN1", Model = "REPi-100-21/0000-0" };
				var adjust2 = new cPressureAdjustProcedure();
				data.load(loaded, "SN1", adjust2, new cPressureCalibrationProcedure());
				Assert.True(loaded.PositiveAdjustOK);
				Assert.Equal(2.5, loaded.LocalSensorProperties.ThermalCompensationProperties.coefA);
				Assert.Equal("REPi-100-21/0000-0", loaded.Model);
				// The loaded adjusted point must be attached to the loaded object, not to the
				// saved one. RawRead is 5000, the fourth constructor argument above.
				Assert.Equal(5000f, adjust2.REPiTEXNetToAdjust.Single(a => a.REPiTEXNet == loaded).LocalSensorAdjustedPoints.Single().RawRead);
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void CalibrationDataWrittenToTheDeviceComesBackOnTheNextRead()
		{
			uint local = cREPiTEXNetConstants.LocalSensorID, remote = cREPiTEXNetConstants.RemoteSensorID;
			foreach (string version in new[] { "1.0.0.8", "1.0.0.9" })    // bulk, then single-part curve opcodes
				using (var pty = new PtyPair(51))
				using (var device = new REPiTEXNetStandIn { Version = version })
				{
					device.Start(pty.DevicePort);
					var driver = new cREPiTEXNet { SerialPort = pty.ProgramPort };
					driver.Connect();
					// A fresh pty pair and device are created for each version. The wait also
					// requires the driver to have read back that version.
					Assert.True(WaitFor(() => driver.ConnectionStatus == eConnectionStatus.eCONNECTED && driver.Version == version));
					var parts = new SafeBindingList<cQuadraticPart> { new cQuadraticPart(1e-6, 0.5, 3, 0), new cQuadraticPart(2e-6, 0.25, 7, 40000) };
					Assert.True(driver.setInterpolation(parts, remote));
					Assert.True(driver.getInterpolation(out SafeBindingList<cQuadraticPart> back, remote));
					// Only B and Begin are compared between what was written and what came back.
					Assert.Equal(parts.Select(q => (q.B, q.Begin)), back.Select(q => (q.B, q.Begin)));
					if (version == "1.0.0.8")
					{
						driver.Disconnect();
						continue;
					}

					Assert.True(driver.SetCurveConfig(1000, -500, 0.1f, 25, 2, 123, 1.1f, 0.9f, 7, 2, local));
					Assert.True(driver.getCurveConfig(out float pos, out float neg, out float tc, out float t, out float zero, out int zeroRaw, out float pf, out float nf, out uint flags, out byte n, local));
					// All ten curve configuration values must come back exactly, in the order they
					// were written.
					Assert.Equal(new[] { 1000, -500, 0.1f, 25, 2, 123, 1.1f, 0.9f, 7, 2 }, new[] { pos, neg, tc, t, zero, zeroRaw, pf, nf, flags, n });
					Assert.True(driver.setThermalCompensation(20, 1, 0.0005f, remote));
					Assert.True(driver.getThermalCompensation(out float tCold, out float coefA, out float coefB, remote));
					Assert.Equal(new[] { 20, 1, 0.0005f }, new[] { tCold, coefA, coefB });
					Assert.True(driver.setConfiguration(1, 0.75f, 3));
					Assert.True(driver.getConfiguration(out int protocol, out float offset, out int sensors));
					Assert.Equal(new[] { 1, 0.75f, 3 }, new[] { protocol, offset, sensors });
					driver.FeedBleedConfig.maxPulseWidth = 1234;
					Assert.True(driver.SetFeedBleedConfig());
					Assert.True(driver.GetFeedBleedConfig(out cREPiTEXNetFeedBleed feedBleed));
					Assert.Equal(1234, feedBleed.maxPulseWidth);
					Assert.True(driver.setModel("REPi-104-21/0000-0") && driver.setSerialNumber("SN987654321"));
					Assert.True(driver.getModel(out string model));
					Assert.True(driver.getSerialNumber(out string serial));
					// The model read back may be padded with '\0', which is trimmed before it is
					// joined to the serial.
					Assert.Equal("REPi-104-21/0000-0SN987654321", model.TrimEnd('\0') + serial);
					Assert.Equal(10000f, driver.Sensor.Range);
					Assert.True(driver.Save() && driver.setLocked(true));
					// The device must record exactly one save and be locked.
					Assert.True(device.Saves == 1 && device.Locked);
					// The stored and calculated firmware checksums must match and be non-zero.
					Assert.True(driver.getStatus(out uint fwChks, out uint fwCalcChks) && fwChks == fwCalcChks && fwChks != 0);
					driver.Disconnect();
				}
		}

		[Fact]
		public void DriversSharingAutoDetectionSkipASerialClaimedByAnother()
		{
			const string model = "REPi-253-20/0077-1";
			var accept = new List<string> { "77" };      // special code 77 leaves out other devices AUTO finds
			using (var pty1 = new PtyPair(52))
			using (var pty2 = new PtyPair(53))
			using (var device1 = new REPiTEXNetStandIn { SerialNumber = "CAL52000001", Model = model })
			using (var device2 = new REPiTEXNetStandIn { SerialNumber = "CAL53000002", Model = model })
			{
				device1.Start(pty1.DevicePort);
				device2.Start(pty2.DevicePort);
				var drivers = new List<cREPiTEXNet>();
				// Each driver starts with no port and auto-detection limited to special code 77.
				// It is kept in the list, so finally can disconnect it even if an assertion fails.
				Func<cREPiTEXNet> start = () =>
				{
					var driver = new cREPiTEXNet { SerialPort = null };
					driver.Connect(accept, null, true);
					driver.Connect();
					drivers.Add(driver);
					return driver;
				};
				Func<cREPiTEXNet, bool> up = d => d.ConnectionStatus == eConnectionStatus.eCONNECTED && d.Model == model;
				try
				{
					var first = start();
					Assert.True(WaitFor(() => up(first), 60000));  // one scan at a time: ptys are not exclusive
					var second = start();
					Assert.True(WaitFor(() => up(second), 60000));
					// The two serials are sorted first, since either driver may find either
					// device.
					Assert.Equal(new[] { "CAL52000001", "CAL53000002" }, new[] { first.SerialNumber, second.SerialNumber }.OrderBy(x => x));
					string freed = second.SerialNumber;
					second.Disconnect();
					// Disconnect and Unassign release the serial. A third AUTO driver must then
					// claim exactly that serial and never the one the first driver still holds.
					second.Unassign();
					var third = start();
					Assert.True(WaitFor(() => up(third) && third.SerialNumber == freed, 60000));
					Assert.NotEqual(first.SerialNumber, third.SerialNumber);
				}
				finally { drivers.ForEach(d => d.Disconnect()); }
			}
		}

		[Fact]
		public void DeviceRejectedBySpecialCodeIsNeverReportedConnected()
		{
			using (var pty = new PtyPair(54))
			using (var device = new REPiTEXNetStandIn { SerialNumber = "CAL54000003", Model = "REPi-253-20/0055-1" })
			{
				device.Start(pty.DevicePort);
				var driver = new cREPiTEXNet { SerialPort = pty.ProgramPort };
				int connects = 0;
				driver.OnConnect += (sender, e) => connects++;
				// Special code "55" is passed as the second list argument. The device's model ends
				// in "0055", and the test requires that the driver never connects to it.
				driver.Connect(null, new List<string> { "55" }, false);
				driver.Connect();
				// For 3 s neither OnConnect may fire nor the status read connected. The test
				// passes only if WaitFor returns false.
				Assert.False(WaitFor(() => connects > 0 || driver.ConnectionStatus == eConnectionStatus.eCONNECTED, 3000));
				driver.Disconnect();
			}
		}
	}
}
