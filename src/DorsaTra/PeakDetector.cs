using System.Collections.Generic;

namespace REPIPlot
{
    /// <summary>
    /// Finds the local maxima of a series of values.
    /// </summary>
    public static class PeakDetector
    {
        /// <summary>
        /// Ascending indices of the points higher than the point before and than the next
        /// different value after them; a flat top is marked at its first point. The first and
        /// last points are never peaks.
        /// </summary>
        public static List<int> GetPeaks(List<double> values)
        {
            List<int> peaks = new List<int>();
            for (int i = 1; i < values.Count - 1; i++)
            {
                if (values[i] <= values[i - 1])
                    continue;
                int j = i + 1;
                while (j < values.Count - 1 && values[j] == values[i])
                    j++;
                if (values[j] < values[i])
                    peaks.Add(i);
            }
            return peaks;
        }
    }
}
