/*
 * Runs a stepwise regulator response test: for each configured step it drives the regulator to the
 * step's pressure, times how long it takes to get there and settle, tracks the overshoot, records
 * a result and passes or fails the step. cREPiResponseTest is a state machine advanced by poll,
 * which the caller must invoke repeatedly; start arms it with a 5000 ms zero wait, and each step
 * then walks SET_PRESSURE, REGULATING, WATCH_OVERSHOOT and possibly WAIT_STABLE until testEnd
 * moves on or stops. testTimer and stabTimer are shared by the step methods and measure different
 * intervals in each state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Diagnostics;
using System.Xml.Serialization;
using OBMETIA.Tools;


namespace DorsaTra
{
    [Serializable]
    public class cREPiResponseTestParameters : INotifyPropertyChanged
    {
        [NonSerialized, SkipProperty]
        public object Owner;
        /// <summary>
        /// maxTime is compared against Stopwatch milliseconds; testPressure, maxOvershoot and
        /// tolerance are pressures or pressure offsets in the regulator's setpoint units.
        /// </summary>
        private float _testPressure;
        private int _maxTime;
        private float _maxOvershoot;
        private float _tolerance;

        [DisplayName("Pressão de teste")]
        public float testPressure
        {
            get
            {
                return _testPressure;
            }
            set
            {
                // Float equality: only an exactly equal value skips the event.
                if (value != testPressure)
                {
                    _testPressure = value;
                    NotifyPropertyChanged("testPressure");
                }
            }
        }
        [DisplayName("Tempo de regulagem")]
        public int maxTime
        {
            get
            {
                return _maxTime;
            }
            set
            {
                if (value != maxTime)
                {
                    _maxTime = value;
                    NotifyPropertyChanged("maxTime");
                }
            }
        }
        [DisplayName("Overshoot")]
        public float maxOvershoot
        {
            get
            {
                return _maxOvershoot;
            }
            set
            {
                if (value != maxOvershoot)
                {
                    _maxOvershoot = value;
                    NotifyPropertyChanged("maxOvershoot");
                }
            }
        }
        [DisplayName("Tolerância")]
        public float tolerance
        {
            get
            {
                return _tolerance;
            }
            set
            {
                if (value != tolerance)
                {
                    _tolerance = value;
                    NotifyPropertyChanged("tolerance");
                }
            }
        }

        //########################################  data binding support ####################################
        [field: NonSerialized] 
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));     // refresh all
            }
        }
        
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Sometimes the event handler store executable event data invocation objects
				// beyond the last event invocation. Here we will call those missinformed event
				// invocations safelly, by only invoking event handlers that are not null
				// (stil not empty, but exists). This way a nullreference exception could be avoided.
				foreach( Delegate d in handler.GetInvocationList() )
				{
					System.ComponentModel.ISynchronizeInvoke syncer;
					if( Owner == null )
					{
						syncer = d.Target as System.ComponentModel.ISynchronizeInvoke;
					}
					else
					{
						syncer = Owner as System.ComponentModel.ISynchronizeInvoke;
					}
					if( syncer != null && syncer.InvokeRequired )
					{
						syncer.BeginInvoke( d, new Object[]{ this, new PropertyChangedEventArgs( propertyName ) } );
					}
					else
					{
						d.DynamicInvoke( new Object[]{ this, new PropertyChangedEventArgs( propertyName ) } );
					}
				}
        
            }
        }


        //#####################################################################################################

        public cREPiResponseTestParameters()
        {
            // Defaults: target 100000, 3000 ms time budget, 2000 overshoot limit and a band of
            // ±1000 around the setpoint.
            _testPressure = 100000.0f;
            _maxTime = 3000;
            _maxOvershoot = 2000.0f;
            _tolerance = 1000.0f;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so Owner stays null and every value
        /// comes from the arguments.
        /// </summary>
        public cREPiResponseTestParameters(float testPressure, int maxTime, float maxOvershoot, float tolerance)
        {
            _testPressure = testPressure;
            _maxTime = maxTime;
            _maxOvershoot = maxOvershoot;
            _tolerance = tolerance;
        }

        public cREPiResponseTestParameters(Object Owner) : this()
        {
            this.Owner = Owner;
        }
    }

    /// <summary>
    /// Measured outcome of one step; testEnd creates one for every step that finishes, whether it
    /// passed or failed.
    /// </summary>
    [Serializable]
    public class cREPiResponseTestResult : cREPiResponseTestParameters
    {
        private float _finalPressure;
        private float _peakPressure;
        /// <summary>
        /// Milliseconds until the pressure first entered the band; for a step that timed out, the
        /// whole time spent regulating.
        /// </summary>
        private long _regulationTime;
        /// <summary>
        /// Summed milliseconds from waitStabStep; 0 when the step ended without entering
        /// WAIT_STABLE.
        /// </summary>
        private long _stabTime;

        [DisplayName("Pressão final")]
        public float finalPressure
        {
            get
            {
                return _finalPressure;
            }
            set
            {
                if (value != finalPressure)
                {
                    _finalPressure = value;
                    NotifyPropertyChanged("finalPressure");
                }
            }
        }
        [DisplayName("Pico de pressão")]
        public float peakPressure
        {
            get
            {
                return _peakPressure;
            }
            set
            {
                if (value != peakPressure)
                {
                    _peakPressure = value;
                    NotifyPropertyChanged("peakPressure");
                }
            }
        }
        [DisplayName("Tempo de regulagem")]
        public long regulationTime
        {
            get
            {
                return _regulationTime;
            }
            set
            {
                if (value != regulationTime)
                {
                    _regulationTime = value;
                    NotifyPropertyChanged("regulationTime");
                }
            }
        }
        [DisplayName("Tempo de estabilização")]
        public long stabTime
        {
            get
            {
                return _stabTime;
            }
            set
            {
                if (value != stabTime)
                {
                    _stabTime = value;
                    NotifyPropertyChanged("stabTime");
                }
            }
        }

        public cREPiResponseTestResult()
        {
        }

    }

    public class cREPiResponseTest : INotifyPropertyChanged
    {
        private float _pressure;
        /// <summary>
        /// Steps run in list order; start does nothing while this list is empty.
        /// </summary>
        public LandaTra.SafeBindingList<cREPiResponseTestParameters> TestParameters;
        /// <summary>
        /// Cleared by start; one entry is appended per finished step.
        /// </summary>
        public LandaTra.SafeBindingList<cREPiResponseTestResult> TestResults;

        /// <summary>
        /// testTimer times the current state: the zero wait, the time to reach the band, the
        /// overshoot watch, and in WAIT_STABLE the time since the pressure was last outside the
        /// band.
        /// </summary>
        private Stopwatch testTimer;
        /// <summary>
        /// In WAIT_STABLE stabTimer runs only while the pressure is outside the band, so IsRunning
        /// doubles as the outside-band flag.
        /// </summary>
        private Stopwatch stabTimer;

        /// <summary>
        /// startPressure fixes a step's direction: below the setpoint means a rising step, anything
        /// else a falling one.
        /// </summary>
        private float startPressure;
        /// <summary>
        /// Highest pressure seen on a rising step, lowest on a falling one.
        /// </summary>
        private float peakPressure;

        private Task ResposeTestTask;

        int parameterIdx;

        /// <summary>
        /// Time from Go until the band was reached, and the summed settling time; testEnd copies
        /// both into the result and judges them against maxTime.
        /// </summary>
        long timeToSetpoint;
        long timeToStab;

        /// <summary>
        /// Last sensor reading taken by poll; it is written through the field, so it raises no
        /// change event.
        /// </summary>
        public float pressure
        {
            get
            {
                return _pressure;
            }
            private set
            {
                _pressure = value;
            }
        }

        private eResponsetestState _ResponsetestState;

        /// <summary>
        /// Must be set with setRegulator before start or poll, which dereference it.
        /// </summary>
        public cPressureRegulator Regulator { get; private set; }

        public eResponsetestState ResponsetestState
        {
            get
            {
                return _ResponsetestState;
            }
            private set
            {
                if (value != ResponsetestState)
                {
                    _ResponsetestState = value;
                    NotifyPropertyChanged("ResponsetestState");
                }
            }
        }

        public cREPiResponseTest()
        {
            testTimer = new Stopwatch();
            stabTimer = new Stopwatch();

            TestParameters = new LandaTra.SafeBindingList<cREPiResponseTestParameters>();
            TestResults = new LandaTra.SafeBindingList<cREPiResponseTestResult>();

            // Set through the field, so construction raises no event.
            _ResponsetestState = eResponsetestState.eIDLE;
        }
                

        public void setRegulator(cPressureRegulator Regulator)
        {
            this.Regulator = Regulator;
        }

        /// <summary>
        /// Blocking loop that runs the state machine every 10 ms on the calling thread until the
        /// test reaches a resting state.
        /// </summary>
        private void doLeakTest()
        {
            do
            {
                if (testIsRunning())
                    _pressure = Regulator.PressureSensor.Pressure;
                runTest();
                if (testIsRunning())
                {
                    _pressure = Regulator.PressureSensor.Pressure;
                    System.Threading.Tasks.Task.Delay(10).Wait();
                }
            }
            while (testIsRunning());
        }

        public void poll()
        {
            // Pressure is read before and after runTest, so it reflects the sample taken after any
            // state change; outside a run nothing is read.
            if (testIsRunning())
            {
                _pressure = Regulator.PressureSensor.Pressure;
                runTest();
            }
            if (testIsRunning())
                _pressure = Regulator.PressureSensor.Pressure;
        }

        public bool testIsRunning()
        {
            // IDLE, REPROVED and APPROVED are the resting states; any other state means poll still
            // has work to do.
            return ResponsetestState != eResponsetestState.eIDLE &&
                   ResponsetestState != eResponsetestState.eREPROVED &&
                   ResponsetestState != eResponsetestState.eAPPROVED;
        }

        /// <summary>
        /// Has no effect while a test is running or when no step is configured. A new run clears
        /// the previous results and stops the regulator before the zero wait begins.
        /// </summary>
        public void start()
        {
            if (!testIsRunning() && TestParameters.Count > 0)
            {
                TestResults.Clear();
                parameterIdx = 0;
                Regulator.Stop();
                ResponsetestState = eResponsetestState.eZERO;
                // Starts the count that zeroStep waits on.
                testTimer.Restart();
            }
        }

        public void stop()
        {
            // Aborting adds no result for the step in progress.
            if (testIsRunning())
            {
                Regulator.Stop();
                ResponsetestState = eResponsetestState.eIDLE;
                testTimer.Stop();
            }
        }

        private void zeroStep()
        {
            // More than 5000 ms must pass after start before the first step is set.
            if (testTimer.ElapsedMilliseconds > 5000)
            {
                parameterIdx = 0;
                ResponsetestState = eResponsetestState.eSET_PRESSURE;
            }
        }

        private void setPressureStep()
        {
            // Runs within a single poll. From the second step on it follows testEnd directly, so
            // startPressure is the pressure the previous step ended at, and that decides whether
            // this step rises or falls.
            Regulator.Setpoint = TestParameters[parameterIdx].testPressure;
            startPressure = Regulator.PressureSensor.UnfilteredPressure;
            peakPressure = startPressure;
            Regulator.Go();
            ResponsetestState = eResponsetestState.eREGULATING;
            testTimer.Restart();
        }

        private void regulatingStep()
        {
            float currentPressure = Regulator.PressureSensor.UnfilteredPressure;
            // Example rising step: setpoint 100000, tolerance 1000, start 20000; the band counts
            // as reached once a sample exceeds 99000.
            if (startPressure < Regulator.Setpoint)
            {
                if (currentPressure > peakPressure)
                {
                    peakPressure = currentPressure;
                }
                if (currentPressure > Regulator.Setpoint - TestParameters[parameterIdx].tolerance)
                {
                    timeToSetpoint = testTimer.ElapsedMilliseconds;
                    testTimer.Restart();
                    // testTimer restarts here, so WATCH_OVERSHOOT gets its own 5000 ms window.
                    timeToStab = 0;
                    ResponsetestState = eResponsetestState.eWATCH_OVERSHOOT;
                    stabTimer.Restart();
                }
            }
            else
            {
                if (currentPressure < peakPressure)
                {
                    peakPressure = currentPressure;
                }
                // Falling step: the band is reached below setpoint + tolerance, e.g. under 51000
                // for setpoint 50000 and tolerance 1000.
                if (currentPressure < Regulator.Setpoint + TestParameters[parameterIdx].tolerance)
                {
                    timeToSetpoint = testTimer.ElapsedMilliseconds;
                    testTimer.Restart();
                    timeToStab = 0;
                    ResponsetestState = eResponsetestState.eWATCH_OVERSHOOT;
                    stabTimer.Stop();
                }
            }
            // A step still outside the band when its time budget runs out ends there and fails.
            if (ResponsetestState == eResponsetestState.eREGULATING && testTimer.ElapsedMilliseconds > TestParameters[parameterIdx].maxTime)
            {
                // Example: with maxTime 3000, a step still outside the band at 3010 ms gets
                // regulationTime 3010.
                timeToSetpoint = testTimer.ElapsedMilliseconds;
                timeToStab = 0;
                testEnd();
            }
        }

        /// <summary>
        /// Same direction rule as regulatingStep: rising steps keep the maximum, falling steps the
        /// minimum.
        /// </summary>
        private void updatePeak(float currentPressure)
        {
            if (startPressure < Regulator.Setpoint)
            {
                if (currentPressure > peakPressure)
                {
                    peakPressure = currentPressure;
                }
            }
            else
            {
                if (currentPressure < peakPressure)
                {
                    peakPressure = currentPressure;
                }
            }
        }

        /// <summary>
        /// True for a rising step; a start pressure equal to the setpoint counts as falling.
        /// </summary>
        private bool isFeedTest()
        {
            return startPressure < Regulator.Setpoint;
        }

        private void waitForOvershootStep()
        {
            float currentPressure = Regulator.PressureSensor.UnfilteredPressure;
            updatePeak(currentPressure);
            if (isFeedTest())
            {
                // Moving to WAIT_STABLE takes a sample beyond setpoint + maxOvershoot on a rising
                // step, or below setpoint - maxOvershoot on a falling one; testTimer restarts
                // there, so the 5000 ms check below cannot end the new state in the same call.
                if (currentPressure > Regulator.Setpoint + TestParameters[parameterIdx].maxOvershoot)
                {
                    stabTimer.Restart();
                    testTimer.Restart();
                    timeToStab = 0;
                    ResponsetestState = eResponsetestState.eWAIT_STABLE;
                }
            }
            else
            {
                if (currentPressure < Regulator.Setpoint - TestParameters[parameterIdx].maxOvershoot)
                {
                    stabTimer.Restart();
                    testTimer.Restart();
                    timeToStab = 0;
                    ResponsetestState = eResponsetestState.eWAIT_STABLE;
                }
            }

            // With no such excursion within 5000 ms, the step ends here with stabTime 0.
            if (testTimer.ElapsedMilliseconds >= 5000)
            {
                testEnd();
            }
        }

        /// <summary>
        /// Counts the settling time: from the overshoot until the pressure last enters setpoint ±
        /// tolerance, so a stay inside the band that it leaves again counts too. The step ends once
        /// the pressure has stayed inside the band for a continuous 5000 ms.
        /// </summary>
        private void waitStabStep()
        {
            float currentPressure = Regulator.PressureSensor.UnfilteredPressure;
            if (currentPressure > Regulator.Setpoint + TestParameters[parameterIdx].tolerance)
            {
                if (!stabTimer.IsRunning)
                {
                    stabTimer.Restart();
                    // testTimer has been counting since the last outside sample, so its value is
                    // the in-band stretch that just ended, and it is added to the settling time.
                    timeToStab += testTimer.ElapsedMilliseconds;
                }
                testTimer.Restart();
            }
            else if (currentPressure < Regulator.Setpoint - TestParameters[parameterIdx].tolerance)
            {
                if (!stabTimer.IsRunning)
                {
                    stabTimer.Restart();
                    timeToStab += testTimer.ElapsedMilliseconds;
                }
                testTimer.Restart();
            }
            else if (stabTimer.IsRunning)
            {
                // Re-entering the band adds the time spent outside. Example: 400 ms out, 200 ms
                // in, 300 ms out, then 5000 ms in gives timeToStab 400 + 200 + 300 = 900.
                timeToStab += stabTimer.ElapsedMilliseconds;
                stabTimer.Stop();
            }

            if (testTimer.ElapsedMilliseconds >= 5000)
            {
                testEnd();
            }
        }

        private void testEnd()
        {
            // Sampled unfiltered at the moment the step ends.
            float lastPressure = Regulator.PressureSensor.UnfilteredPressure;
            cREPiResponseTestResult result = new cREPiResponseTestResult();
            cDataCopy.CopyAllTo<cREPiResponseTestParameters>(TestParameters[parameterIdx], result);
            result.peakPressure = peakPressure;
            result.stabTime = timeToStab;
            result.regulationTime = timeToSetpoint;
            result.finalPressure = lastPressure;
            // Added before the verdict, so a failing step's result is kept too.
            TestResults.Add(result);
            // Example: setpoint 100000, maxTime 3000, maxOvershoot 2000; reaching the band in 1200
            // ms, settling in 1500 ms and peaking at 101500 passes, while 1200 + 2000 ms fails on
            // time.
            if ((timeToStab + timeToSetpoint > TestParameters[parameterIdx].maxTime) ||
                 Math.Abs(peakPressure - Regulator.Setpoint) > TestParameters[parameterIdx].maxOvershoot)
            {
                // A failure ends the whole run; later steps are not tried.
                Regulator.Stop();
                ResponsetestState = eResponsetestState.eREPROVED;
                return;
            }
            parameterIdx++;
            if (parameterIdx >= TestParameters.Count)
            {
                Regulator.Stop();
                ResponsetestState = eResponsetestState.eAPPROVED;
                return;
            }
            // The next step begins on the next poll without a zero wait.
            ResponsetestState = eResponsetestState.eSET_PRESSURE;
        }

        
        private void runTest()
        {
            // IDLE, REPROVED and APPROVED have no case, so polling in them does nothing.
            switch (ResponsetestState)
            {
                case eResponsetestState.eZERO:
                    zeroStep();
                    break;

                case eResponsetestState.eSET_PRESSURE:
                    setPressureStep();
                    break;

                case eResponsetestState.eREGULATING:
                    regulatingStep();
                    break;

                case eResponsetestState.eWATCH_OVERSHOOT:
                    waitForOvershootStep();
                    break;

                case eResponsetestState.eWAIT_STABLE:
                    waitStabStep();
                    break;
            }
        }

        //########################################  data binding support ####################################
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));     // refresh all
            }
        }

        /// <summary>
        /// Raised synchronously, so ResponsetestState handlers run on whatever thread drives poll.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
			if( PropertyChanged != null )
			{
            	PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
