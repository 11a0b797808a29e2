/*
 * Holds one step of a cycle test: the value cCycleTest sends to the device as a float setpoint,
 * and the whole number of seconds it is held before the next step. The default constructor sets
 * both to 0.
 */
namespace DorsaTra
{
    /// <summary>
    /// cCycleTestSetpoint
    /// </summary>
    public class cCycleTestSetpoint
    {
        private double _Setpoint;
        private int _Seconds;

        public cCycleTestSetpoint()
        {
            _Setpoint = 0;
            _Seconds = 0;
        }

        /// <param name="setpoint">setpoint</param>
        /// <param name="seconds">seconds</param>
        public cCycleTestSetpoint(double setpoint, int seconds)
        {
            _Setpoint = setpoint;
            _Seconds = seconds;
        }

        public double Setpoint
        {
            get { return _Setpoint; }
            set { _Setpoint = value; }
        }

        public int Seconds
        {
            get { return _Seconds; }
            set { _Seconds = value; }
        }
    }
}
