using System;

namespace DorsaTra
{
	/// <summary>
	/// Cálculo da compensação térmica de um sensor a partir dos pontos capturados a frio e a quente.
	/// The REPiTEXNet receives TCold, coefA and coefB (setThermalCompensation) and corrects a reading
	/// P taken at temperature T as (P - coefA * (T - TCold)) / (1 + coefB * (T - TCold)):
	/// coefA is the zero drift per degree, coefB the relative span drift per degree.
	/// </summary>
	public class cThermalCompensation
	{
		cThermalCompensationProperties Properties;

		/// <summary>
		/// The object is kept, not copied: captures made on it after this call are what calcCoefs uses.
		/// </summary>
		public void setProperties(cThermalCompensationProperties properties)
		{
			Properties = properties;
		}

		/// <summary>
		/// Span is the reading at the same applied pressure at each temperature, so the span seen
		/// by the sensor is Span - Zero at that temperature.
		/// </summary>
		public void calcCoefs()
		{
			double dT = Properties.THot - Properties.TCold;
			Properties.coefA = (Properties.ZeroHot - Properties.ZeroCold) / dT;
			Properties.coefB = ((Properties.SpanHot - Properties.ZeroHot) / (Properties.SpanCold - Properties.ZeroCold) - 1) / dT;
		}
	}
}
