/*
 * Fits a straight line by least squares from running sums, so points can be added and removed one
 * at a time without being stored. Alpha and Beta change only in calcCoeficients; Add, Delete and
 * Clear touch only the sums.
 */
namespace DorsaTra
{
    class cLinearRegression
    {
        private double sumXY = 0;
        private double sumX = 0;
        private double sumY = 0;
        private double sumX2 = 0;

        public double Alpha { get { return alpha; } }
        public double Beta { get { return beta; } }

        private double alpha = 0, beta = 0;
        private uint count = 0;

        public void Clear()
        {
            sumXY = 0;
            sumX = 0;
            sumY = 0;
            sumX2 = 0;
            count = 0;
        }

        public void Add(double x, double y)
        {
            sumXY = sumXY + (x * y);
            sumX = sumX + x;
            sumY = sumY + y;
            sumX2 = sumX2 + (x * x);
            count = count + 1;
        }

        /// <summary>
        /// Assumes the pair was added earlier; it only subtracts it from the sums. Once count
        /// reaches 0 it does nothing.
        /// </summary>
        public void Delete(double x, double y)
        {
            if (count > 0)
            {
                sumXY = sumXY - (x * y);
                sumX = sumX - x;
                sumY = sumY - y;
                sumX2 = sumX2 - (x * x);
                count = count - 1;
            }

        }
        /// <summary>
        /// Alpha is the slope and Beta the intercept. For the points (0,1) and (1,3): n=2, Σx=1,
        /// Σy=4, Σxy=3 and Σx²=1, so the shared denominator is 2·1−1=1, giving Alpha=2 and Beta=1.
        /// Fewer than two points, or a NaN result, sets both to 0.
        /// </summary>
        public void calcCoeficients()
        {
            if (count >= 2)
            {
                beta = (((sumX2 * sumY) - (sumXY * sumX))) / ((count * sumX2) - (sumX * sumX));
                alpha = ((count * sumXY) - (sumX * sumY)) / ((count * sumX2) - (sumX * sumX));
                if (double.IsNaN(alpha) || double.IsNaN(beta))
                {
                    alpha = 0;
                    beta = 0;
                }
            }
            else
            {
                alpha = 0;
                beta = 0;
            }
        }
    }
}
