using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Devices;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DorsaTra.Tests
{
	public class REPiTEXNetDataTests
	{
		static bool WaitFor(Func<bool> condition, int ms = 10000)
		{
			var clock = Stopwatch.StartNew();
			while (!condition())
			{
				if (clock.ElapsedMilliseconds > ms) return false;
				Thread.Sleep(20);
			}
			return true;
		}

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
				foreach (var (suffix, t, zero, span) in new[] { ("Cold", 20f, 10f, 1010f), ("Hot", 60f, 50f, 1070f) })
				{
					temperature.ResetStatistics(); temperature.ProcessTemperature(t);
					Click(ctrl, "btnT" + suffix);
					pressure.ResetStatistics(); pressure.ProcessPressure(zero);
					Click(ctrl, "btnZero" + suffix);
					pressure.ResetStatistics(); pressure.ProcessPressure(span);
					Click(ctrl, "btnSpan" + suffix);
				}
				Click(ctrl, "button7");
				Application.DoEvents();
				Assert.Equal(new[] { 20.0, 60, 10, 50, 1010, 1070 }, new[] { props.TCold, props.THot, props.ZeroCold, props.ZeroHot, props.SpanCold, props.SpanHot });
				Assert.Equal(1.0, props.coefA, 9);                  // zero drifts 40 over 40 degrees
				Assert.Equal(0.02 / 40, props.coefB, 9);            // span 1000 -> 1020
			}
		}

		[Fact]
		public void ModelDecodesValidCodesAndKeepsFieldsOnInvalidOnes()
		{
			var model = new cREPiTEXNetModel();
			Assert.True(model.setModel("REPi-253-21/0056-3"));
			Assert.Equal(2500.0, model.getRange(), 9);
			Assert.Equal("56", model.getSpecialCode());
			Assert.True(model.isTexNET() && model.hasRemoteSensor() && model.hasNegativeRegulation());
			Assert.False(model.setModel("REPi-253-21/0056"));
			Assert.False(model.setModel("REPI-100-11/0000-0"));
			Assert.True(model.isTexNET() && model.isModelValid());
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
				Assert.Equal(1000f, device.Setpoint);
				regulator.Go();
				Assert.Equal(REPiTEXNetStandIn.eState.Running, device.State);
				regulator.Pause();
				Assert.Equal(REPiTEXNetStandIn.eState.Paused, device.State);
				regulator.Stop();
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
				data.save(saved, "SN1", adjust, calibration);
				data.save(saved, "SN1.xml");
				Assert.True(File.Exists(Path.Combine(dir, "SN1.repidt")) && File.Exists(Path.Combine(dir, "SN1_000.repidt")));
				Assert.Equal(ePressureUnits.ePUNIT_KPA, new cDorsaTraParameters(saved).PressureUnit);

				var loaded = new cREPiTEXNet { SerialNumber = "SN1", Model = "REPi-100-21/0000-0" };
				var adjust2 = new cPressureAdjustProcedure();
				data.load(loaded, "SN1", adjust2, new cPressureCalibrationProcedure());
				Assert.True(loaded.PositiveAdjustOK);
				Assert.Equal(2.5, loaded.LocalSensorProperties.ThermalCompensationProperties.coefA);
				Assert.Equal("REPi-100-21/0000-0", loaded.Model);
				Assert.Equal(5000f, adjust2.REPiTEXNetToAdjust.Single(a => a.REPiTEXNet == loaded).LocalSensorAdjustedPoints.Single().RawRead);
			}
			finally { Directory.Delete(dir, true); }
		}
	}
}
