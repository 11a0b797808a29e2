/*
 * Holds chart, serial-link and pressure-unit settings plus lists of setpoints and tests; most
 * properties start with defaults.
 */
using FCManometer;
using LandaTra;


namespace DorsaTra {
	public class cParameters {
		public eTimeUnit TimeUnit { get; set; }
		public uint ChartSamples { get; set; } = 100;
		public double ChartInterval { get; set; } = 100;
		public bool ChartAutoScale { get; set; } = true;
		public string SerialPortName { get; set; } = "AUTO";
		public int Baudrate { get; set; } = 9600;
		public int Address { get; set; } = 1;
		public cSampler Sampler { get; set; }

		/// <summary>
		/// Both limits start as NaN, which compares false with every number.
		/// </summary>
		public double ChartMax { get; set; } = double.NaN;
		public double ChartMin { get; set; } = double.NaN;

		public ePressureUnits PressureUnit { get; set; } = ePressureUnits.ePUNIT_KPA;
		/// <summary>
		/// No initializer, so this and Tests stay null until assigned.
		/// </summary>
		public SafeBindingList<cCycleTestSetpoint> Setpoints { get; set; }
		public SafeBindingList<cSampler> Tests { get; set; }
	}
}
