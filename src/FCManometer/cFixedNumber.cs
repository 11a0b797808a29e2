/*
 * Quantizes doubles onto a grid of resolution steps. An instance remembers its last input and
 * output so that set can apply hysteresis: a value near the midpoint between two steps stays on
 * the step already shown instead of flipping back and forth. setResolution and setHysteresis
 * re-run set on the last input, so the output reflects a new parameter at once. The static fix
 * needs no instance and truncates toward zero without hysteresis.
 */
using System.Linq;

namespace FCManometer
{
   public class cFixedNumber
    {
        private double resolution;
        private double lastOutput;
        /// <summary>
        /// setHysteresis accepts values from 0 up to, but not including, 0.5; the constructors
        /// store the value unchecked.
        /// </summary>
        private double hysteresis; // from 0 to 0.5

        /// <summary>
        /// Kept so that a parameter change can recompute the output. It is 0 until the first set
        /// call, except in the copy constructor.
        /// </summary>
        private double lastInput;

        public cFixedNumber(cFixedNumber fixedNumber)
        {
            resolution = fixedNumber.resolution;
            lastOutput = fixedNumber.lastOutput;
            hysteresis = fixedNumber.hysteresis;
            lastInput = fixedNumber.lastInput;
        }

        public cFixedNumber()
        {
            // Defaults to steps of 0.001 and hysteresis 0.25.
            resolution = 0.001;
            lastOutput = 0.0;
            hysteresis = 0.25;
        }

        public cFixedNumber(double resolution, float hysteresis)
        {
            this.resolution = resolution;
            // The float argument is widened to double.
            this.hysteresis = hysteresis;
            this.lastOutput = 0.0;
        }

        public cFixedNumber(double resolution)
        {
            this.resolution = resolution;
            this.lastOutput = 0.0;
            this.hysteresis = 0.25;
        }

        public void setResolution(double value)
        {
            // After the change, set(lastInput) recomputes the output. Its direction test still
            // compares against the old lastOutput, so the new result depends on which step was
            // showing before.
            resolution = value;
            set(lastInput);
        }

        public void setHysteresis(double value)
        {
            // A value outside this range is ignored silently, leaving both hysteresis and the
            // output unchanged.
            if (value >= 0.0 && value < 0.5)
            {
                hysteresis = value;
                set(lastInput);
            }
        }

        /// <summary>
        /// Rounds away from zero with a biased offset: moving away from the last output adds 0.5 -
        /// h, otherwise 0.5 + h. With resolution 1 and h 0.25, from 0 an input of 2.8 gives 3, and
        /// then falling to 2.3 still gives 3 because 2.3 + 0.75 truncates to 3.
        /// </summary>
        public double set(double value)
        {
            long intValue;

            lastInput = value;

            if (value < 0.0)
            {
                if (value < lastOutput)
                {
                    // For negative input moving further below the last output, 0.5 - h is
                    // subtracted before the cast truncates toward zero. With resolution 1, h 0.25
                    // and last output 0, an input of -2.8 gives -3.05, which truncates to -3.
                    intValue = unchecked((long)(value / resolution - (0.5 - hysteresis)));
                }
                else
                {
                    // Moving back toward zero subtracts 0.5 + h, so the output holds. With last
                    // output -3, an input of -2.3 gives -3.05, which stays -3.
                    intValue = unchecked((long)(value / resolution - (0.5 + hysteresis)));
                }
            }
            else
            {
                if (value > lastOutput)
                {
                    // unchecked means that a quotient beyond the range of long does not throw, but
                    // the resulting integer is unspecified.
                    intValue = unchecked((long)(value / resolution + (0.5 - hysteresis)));
                }
                else
                {
                    intValue = unchecked((long)(value / resolution + (0.5 + hysteresis)));
                }
            }

            // The output is always an integer count of steps times resolution, so it carries
            // binary rounding, for example 3 * 0.1 is 0.30000000000000004.
            lastOutput = resolution * intValue;
            return get();
        }

        public double get()
        {
            return lastOutput;
        }

        public static double fix(double value, double resolution)
        {
            // Truncates toward zero: fix(2.99, 1) gives 2 and fix(-2.99, 1) gives -2.
            long intValue = unchecked((long)(value / resolution));

            return resolution * intValue;
        }
    }
}
