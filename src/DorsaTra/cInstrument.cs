/*
 * Abstract base for a measuring instrument. Derived classes supply the reading, the raw value, the
 * name, the serial connection, the error state and max/min tracking. The base creates one
 * cSignalStatistics for processed values and one for raw values on each instance, and the public
 * fields and the read-only properties expose those same two objects.
 */
using Tex.MathFunctions;

namespace DorsaTra
{
    public abstract class cInstrument
    {
        public cSignalStatistics _SignalStatistics = new cSignalStatistics();
        public cSignalStatistics _RawStatistics = new cSignalStatistics();
        private cStandardCal _StdCalibration;

        public cSignalStatistics SignalStatistics { get { return _SignalStatistics; } }
        public cSignalStatistics RawStatistics { get { return _RawStatistics; } }
        public cStandardCal StdCalibration { get; set; }

        public abstract double getValue();
        public abstract double getRaw();
        public abstract string getName();
        public abstract bool isConnected();
        public abstract bool isActive();
        public abstract void setSerialPort(string comName);
        public abstract void connect();
        public abstract void disconnect();
        public abstract void init();
        public abstract bool Error();
        public abstract double getMaxValue();
        public abstract double getMinValue();
        public abstract void resetMaxMin();
    }
}
