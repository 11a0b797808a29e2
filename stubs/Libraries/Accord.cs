// Stand-in for Accord.Statistics (Accord.NET, not served by any registry). Not the real library:
// only the member the project calls, handing on to MathNet.Numerics.
namespace Accord.Statistics
{
	public static class Measures
	{
		/// <summary>Arithmetic mean; NaN for an empty array.</summary>
		public static double Mean(double[] values)
		{
			return MathNet.Numerics.Statistics.Statistics.Mean(values);
		}
	}
}
