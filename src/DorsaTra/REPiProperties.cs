/*
 * Holds a whole pressure-calibration setup that is saved to and loaded from XML, plus a leak test
 * that runs against a pressure regulator. cDorsaTraSetup writes all its public fields with
 * XmlSerializer, and Load copies each field from a freshly deserialized instance onto this one.
 * cREPiLeakTest is driven by a background task that start() creates. About every 10 ms the task
 * runs one step of a fill, stabilise and measure sequence, holding a lock it shares with stop().
 * Each step either waits, advances and restarts the timer, or ends the test as approved or
 * reproved. cREPiLeakTestParameters supplies the step times and tolerance and raises change events
 * that can be marshalled to another thread.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using LandaTra;

namespace DorsaTra
{
    public class cDorsaTraSetup
    {
        /// <summary>
        /// Load and Save use the file name exactly as given and do not append this extension.
        /// </summary>
        public static readonly string DefaultExtension = ".repic";
        public cDorsaTraParameters DorsaTraParameters;
        public cREPiTEXNetProperties REPiTEXNetProperties;
        public SafeBindingList<cPressurePoint> AdjustPoints;
        public SafeBindingList<cCalibrationPressurePoint> CalibrationPoints;
        public SafeBindingList<cPressureAdjustedPoint> LocalSensorAdjustedPoints;
        public SafeBindingList<cPressureAdjustedPoint> RemoteSensorAdjustedPoints;
        public SafeBindingList<cPressureCalibratedPoint> LocalSensorCalibratedPoints;
        public SafeBindingList<cPressureCalibratedPoint> RemoteSensorCalibratedPoints;
        public cREPiLeakTestParameters REPiLeaktestParameters;
        public SafeBindingList<cREPiResponseTestParameters> ResponseTestParamters;
        public SafeBindingList<cREPiResponseTestResult> ResponseTestResults;

        /// <summary>
        /// No field is null after construction, so Save can write a setup that was never loaded.
        /// XmlSerializer also calls this constructor when it builds the instance that Load reads
        /// from.
        /// </summary>
        public cDorsaTraSetup()
        {
            DorsaTraParameters = new cDorsaTraParameters();
            REPiTEXNetProperties = new cREPiTEXNetProperties();
            AdjustPoints = new SafeBindingList<cPressurePoint>();
            CalibrationPoints = new SafeBindingList<cCalibrationPressurePoint>();
            LocalSensorAdjustedPoints = new SafeBindingList<cPressureAdjustedPoint>();
            RemoteSensorAdjustedPoints = new SafeBindingList<cPressureAdjustedPoint>();
            LocalSensorCalibratedPoints = new SafeBindingList<cPressureCalibratedPoint>();
            RemoteSensorCalibratedPoints = new SafeBindingList<cPressureCalibratedPoint>();
            REPiLeaktestParameters = new cREPiLeakTestParameters();
            ResponseTestParamters = new SafeBindingList<cREPiResponseTestParameters>();
            ResponseTestResults = new SafeBindingList<cREPiResponseTestResult>();
        }

        /// <summary>
        /// If the file does not exist, the method returns quietly and every current value stays.
        /// Otherwise it deserializes a separate instance and reassigns each field from it. This
        /// object keeps its identity, but code still holding one of the old lists or parameter
        /// objects keeps the old instance and gets no notification.
        /// </summary>
        public void Load(string FileName)
        {
            if (System.IO.File.Exists(FileName))
            {
                System.Xml.Serialization.XmlSerializer XmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(cDorsaTraSetup));

                using (System.IO.StreamReader SR = new System.IO.StreamReader(FileName))
                {
                    // Chapuza: En el nombre de los parámetros de los puntos de calibración a veces aparece un unicode inválido. XmlReader.Create no
                    // valida los parametros en caso de ReadOuterXml() o en el caso que alguien no tenga el .net actualizado. Si nos atenemos a
                    // la version de framework 4.5 no es un problema.
                    System.Xml.XmlReaderSettings rdSetting = new System.Xml.XmlReaderSettings() { CheckCharacters = false };
                    System.Xml.XmlReader rd = System.Xml.XmlReader.Create(SR, rdSetting);
                    
                    // Deserialize throws InvalidOperationException for malformed XML. Nothing has
                    // been assigned at that point, because the copying below starts only after it
                    // returns.
                    cDorsaTraSetup file = (cDorsaTraSetup)XmlSerializer.Deserialize(rd);

                    REPiTEXNetProperties = file.REPiTEXNetProperties;
                    AdjustPoints = file.AdjustPoints;
                    CalibrationPoints = file.CalibrationPoints;
                    LocalSensorAdjustedPoints = file.LocalSensorAdjustedPoints;
                    RemoteSensorAdjustedPoints = file.RemoteSensorAdjustedPoints;
                    LocalSensorCalibratedPoints = file.LocalSensorCalibratedPoints;
                    RemoteSensorCalibratedPoints = file.RemoteSensorCalibratedPoints;
                    DorsaTraParameters = file.DorsaTraParameters;
                    REPiLeaktestParameters = file.REPiLeaktestParameters;
                    ResponseTestParamters = file.ResponseTestParamters;
                    ResponseTestResults = file.ResponseTestResults;
                }
            }
        }

        public bool Exist(string FileName)
        {
            return System.IO.File.Exists(FileName);
        }

        /// <summary>
        /// StreamWriter creates or overwrites the file. Every public field, including all the point
        /// and test lists, goes into one XML document that Load reads back.
        /// </summary>
        public void Save(string FileName)
        {
            System.Xml.Serialization.XmlSerializer XmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(cDorsaTraSetup));
            using (System.IO.StreamWriter SR = new System.IO.StreamWriter(FileName))
            {
                XmlSerializer.Serialize(SR, this);
            }
        }
    }

    /// <summary>
    /// Leak-test settings with change notification. The times are in milliseconds, because
    /// cREPiLeakTest compares them with Stopwatch.ElapsedMilliseconds. The pressure and tolerance
    /// are in whatever unit the regulator's sensor reports.
    /// </summary>
    [Serializable]
    public class cREPiLeakTestParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// When set, its ISynchronizeInvoke decides marshalling for every handler, in place of each
        /// handler's own target.
        /// </summary>
        [NonSerialized]
        [OBMETIA.Tools.SkipProperty]
        public object Owner;

        /// <summary>
        /// The field: target applies the attribute to the compiler-generated delegate field, which
        /// keeps subscribers out of binary serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null property name is the data-binding signal that all properties changed, so bound
        /// views re-read every value. Unlike NotifyPropertyChanged, this raises the event on the
        /// caller's thread with no marshalling.
        /// </summary>
        public void refresh(){
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null)); 
        }

        /// <summary>
        /// Handlers are invoked one at a time so each can be marshalled on its own. If the chosen
        /// ISynchronizeInvoke needs an invoke, the call is queued with BeginInvoke and the setter
        /// returns without waiting. Otherwise DynamicInvoke runs the handler on the current thread.
        /// The arguments carry only the property name, so a queued handler reads whatever value the
        /// property holds when it runs.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                foreach (Delegate del in handler.GetInvocationList())
                {
                    ISynchronizeInvoke syncInvoke;
                    if (Owner == null)
                        syncInvoke = del.Target as ISynchronizeInvoke;
                    else
                        syncInvoke = this.Owner as ISynchronizeInvoke;

                    if (syncInvoke != null && syncInvoke.InvokeRequired)
                        syncInvoke.BeginInvoke(del, new object[] { this, new PropertyChangedEventArgs(propertyName) });
                    else
                        del.DynamicInvoke(new object[] { this, new PropertyChangedEventArgs(propertyName) });
                }
            }
        }

        float _testPressure;
        [DisplayName("Pressão de teste")]
        public float testPressure
        {
            get
            {
                return _testPressure;
            }
            set
            {
                // The event fires only on an actual change, so cREPiLeakTest.start() writing back
                // identical values raises nothing. The other four setters follow the same rule.
                if (value != _testPressure)
                {
                    _testPressure = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int _fillTime;
        [DisplayName("Tempo de regulagem")]
        public int fillTime
        {
            get
            {
                return _fillTime;
            }
            set
            {
                if (value != _fillTime)
                {
                    _fillTime = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int _stabTime;
        [DisplayName("Tempo de estabilização")]
        public int stabTime
        {
            get
            {
                return _stabTime;
            }
            set
            {
                if (value != _stabTime)
                {
                    _stabTime = value;
                    NotifyPropertyChanged();
                }
            }
        }

        int _measureTime;
        [DisplayName("Tempo de medição")]
        public int measureTime
        {
            get
            {
                return _measureTime;
            }
            set
            {
                if (value != _measureTime)
                {
                    _measureTime = value;
                    NotifyPropertyChanged();
                }
            }
        }

        float _tolerance;
        [DisplayName("Tolerância da medição")]
        public float tolerance
        {
            get
            {
                return _tolerance;
            }
            set
            {
                if (value != _tolerance)
                {
                    _tolerance = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The defaults are a 3 s fill, 2 s stabilisation and 10 s measurement, with test pressure
        /// 300000 and tolerance 1000 in the sensor's unit. The backing fields are set directly, so
        /// construction raises no events.
        /// </summary>
        public cREPiLeakTestParameters()
        {
            _testPressure = 300000;
            _fillTime = 3000;
            _stabTime = 2000;
            _measureTime = 10000;
            _tolerance = 1000;
        }

        /// <summary>
        /// Chains to the default constructor, so the defaults are in place before the owner is
        /// stored.
        /// </summary>
        public cREPiLeakTestParameters(object Owner)
            : this()
        {
            this.Owner = Owner;
        }
    }

    /// <summary>
    /// Runs one leak test at a time against the regulator given to setRegulator. State changes
    /// raise PropertyChanged on the test task's thread rather than the caller's, so subscribers
    /// that touch a UI must marshal the call themselves.
    /// </summary>
    public class cREPiLeakTest : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null)); 
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Written by the test task from the sensor's Pressure before and after each step. It is
        /// not updated while no test is running.
        /// </summary>
        float _pressure;
        public cREPiLeakTestParameters TestParameters;
        /// <summary>
        /// Restarted at each step change, so ElapsedMilliseconds is the time spent in the current
        /// step. It is stopped at every ending.
        /// </summary>
        System.Diagnostics.Stopwatch testTimer;
        /// <summary>
        /// The unfiltered reading taken when fill ends and taken again when stabilisation ends.
        /// stabStep and measureStep measure drift against it.
        /// </summary>
        float refPressure;
        /// <summary>
        /// Kept so that the next start() can wait for the previous loop to exit.
        /// </summary>
        private System.Threading.Tasks.Task LeakTestTask;
        // Held by a step and by stop(), so a stop never falls inside a step that then overwrites it.
        private readonly object stepLock = new object();

        public cREPiLeakTest()
        {
            testTimer = new System.Diagnostics.Stopwatch();

            TestParameters = new cREPiLeakTestParameters();

            _LeaktestState = eLeaktestState.eIDLE;
        }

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

        /// <summary>
        /// The time left in the current step, in milliseconds: the step's time minus the stopwatch
        /// reading. It can go slightly negative because steps are checked only about every 10 ms.
        /// For example, fillTime 3000 with 3008 ms elapsed gives -8.
        /// </summary>
        public long remainingTime
        {
            get
            {
                switch (LeaktestState)
                {
                    case eLeaktestState.eIDLE:
                        return 0;

                    case eLeaktestState.eFILL:
                        return (TestParameters.fillTime - testTimer.ElapsedMilliseconds) ;

                    case eLeaktestState.eSTAB:
                        return (TestParameters.stabTime - testTimer.ElapsedMilliseconds);

                    case eLeaktestState.eMEAS:
                        return (TestParameters.measureTime - testTimer.ElapsedMilliseconds);

                    case eLeaktestState.eAPPROVED:
                        return 0;

                    case eLeaktestState.eREPROVED_PRESSURE:
                        return 0;

                    case eLeaktestState.eREPROVED_LEAK_FEED:
                        return 0;

                    case eLeaktestState.eREPROVED_LEAK_BLEED:
                        return 0;

                    default:
                        return 0;
                }
            }
        }

        public cPressureRegulator Regulator
        {
            get;
            private set;
        }

        eLeaktestState _LeaktestState;

        /// <summary>
        /// Changes raise PropertyChanged on whichever thread made them, which during a test is the
        /// task's thread.
        /// </summary>
        public eLeaktestState LeaktestState
        {
            get
            {
                return _LeaktestState;
            }
            private set
            {
                if (value != _LeaktestState)
                {
                    _LeaktestState = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Must be called before start(), because start and every step use Regulator without a null
        /// check.
        /// </summary>
        public void setRegulator(cPressureRegulator Regulator)
        {
            this.Regulator = Regulator;
        }

        /// <summary>
        /// Does nothing while a test is running. Otherwise it waits for the previous task to finish
        /// its last pass. It then enters eFILL through the five-argument overload, and only after
        /// that starts the new task. The order matters: the task loop continues only while
        /// testIsRunning() is true, so it would exit at once if the state were not already eFILL.
        /// </summary>
        public void start()
        {
            if (!testIsRunning())
            {
                // The old task may still be in its 10 ms delay after a stop.
                if (LeakTestTask != null)
                    LeakTestTask.Wait();
                start(TestParameters.testPressure,  TestParameters.fillTime, TestParameters.stabTime, TestParameters.measureTime, TestParameters.tolerance);

                // start task that will keep the test running
                LeakTestTask = new System.Threading.Tasks.Task(doLeakTest);
                LeakTestTask.Start();
            }
        }

        /// <summary>
        /// Each pass samples the pressure, runs one step under stepLock, samples again and sleeps
        /// 10 ms. The loop ends on the first pass that finds the test no longer running, whether a
        /// step ended it or stop() did.
        /// </summary>
        private void doLeakTest()
        {
            do
            {
                if (testIsRunning())
                {
                    _pressure = Regulator.PressureSensor.Pressure;
                }

                lock (stepLock)
                    runTest();

                if (testIsRunning())
                {
                    _pressure = Regulator.PressureSensor.Pressure;
                    System.Threading.Tasks.Task.Delay(10).Wait();
                }

            } while (testIsRunning());

        }

        /// <summary>
        /// False for eIDLE and the four end states, true for any other state.
        /// </summary>
        public bool testIsRunning()
        {
            return (
                    (LeaktestState != eLeaktestState.eIDLE) &&
                    (LeaktestState != eLeaktestState.eREPROVED_LEAK_BLEED) &&
                    (LeaktestState != eLeaktestState.eREPROVED_LEAK_FEED) &&
                    (LeaktestState != eLeaktestState.eREPROVED_PRESSURE) &&
                    (LeaktestState != eLeaktestState.eAPPROVED));
        }

        /// <summary>
        /// Sends the regulator towards the pressure, enters eFILL and restarts the timer. It starts
        /// no task; the stepping loop comes from start().
        /// </summary>
        public void start(float pressure, int fillTime, int stabTime, int measureTime, float tolerance)
        {
            // config
            Regulator.Setpoint = pressure;
            Regulator.Go();

            // change state
            LeaktestState = eLeaktestState.eFILL;

            // start timer
            testTimer.Restart();

            // The arguments are stored last, and the steps read their limits from TestParameters.
            // The setters raise events only for values that differ from the current ones.
            TestParameters.testPressure = pressure;
            TestParameters.fillTime = fillTime;
            TestParameters.stabTime = stabTime;
            TestParameters.measureTime = measureTime;
            TestParameters.tolerance = tolerance;
        }

        /// <summary>
        /// Waits for a step in progress, then stops the regulator and sets the state to idle. The
        /// task sees the idle state on its next pass and exits.
        /// </summary>
        public void stop()
        {
            lock (stepLock)
            {
                if (testIsRunning())
                {
                    Regulator.Stop();

                    // reset state
                    LeaktestState = eLeaktestState.eIDLE;

                    // stop timer
                    testTimer.Stop();
                }
            }
        }

        /// <summary>
        /// Fill always runs for the full fillTime, even if the setpoint is reached early, and
        /// ReachSetpoint is checked once at that point. On success the regulator is paused rather
        /// than stopped; every other ending in this class calls Stop.
        /// </summary>
        private void fillStep()
        {
            if (testTimer.ElapsedMilliseconds >= TestParameters.fillTime)
            {
                if (Regulator.ReachSetpoint)
                {
                    // stop filling
                    Regulator.Pause();

                    // get reference pressure
                    refPressure = Regulator.PressureSensor.UnfilteredPressure;

                    // change state
                    LeaktestState = eLeaktestState.eSTAB;

                    // restart timmer
                    testTimer.Restart();
                }
                else
                {
                    // stop regulator
                    Regulator.Stop();

                    // change state
                    LeaktestState = eLeaktestState.eREPROVED_PRESSURE;

                    // reset timmer
                    testTimer.Stop();
                }
            }
        }

        // test the pressure stability for a while
        private void stabStep()
        {
            // check if its time to stabilize parameters
            if (testTimer.ElapsedMilliseconds >= TestParameters.stabTime)
            {
                // Runs once, after stabTime, comparing the sensor's Pressure with the unfiltered
                // reference. dP is positive when pressure has fallen. With tolerance 1000 and
                // reference 300000, a reading of 298500 gives dP 1500, a bleed, and 301200 gives
                // -1200, a feed. Anything within ±1000 moves on to measurement with a fresh
                // reference.
                float dP = refPressure - Regulator.PressureSensor.Pressure;
                if (dP > TestParameters.tolerance)
                {
                    // pressure bleeding
                    Regulator.Stop();

                    // change state
                    LeaktestState = eLeaktestState.eREPROVED_LEAK_BLEED;

                    // reset timmer
                    testTimer.Stop();
                }
                else if (dP < -TestParameters.tolerance)
                {
                    // pressure feeding up
                    Regulator.Stop();

                    // change state
                    LeaktestState = eLeaktestState.eREPROVED_LEAK_FEED;

                    // reset timmer
                    testTimer.Stop();
                }
                else
                {
                    // get reference pressure
                    refPressure = Regulator.PressureSensor.UnfilteredPressure;

                    // change state
                    LeaktestState = eLeaktestState.eMEAS;

                    // restart timmer
                    testTimer.Restart();
                }
            }
        }

        // test the pressure hold
        private void measureStep()
        {
            // Unlike stabilisation, the drift is checked on every pass and a failure ends the test
            // at once. The leak checks come before the time check, so drift found on the final
            // pass still reproves. Approval needs measureTime to pass with the unfiltered reading
            // staying inside the band.
            float dP = refPressure - Regulator.PressureSensor.UnfilteredPressure;
            // track pressure
            if (dP > TestParameters.tolerance )
            {
                // pressure bleeding
                Regulator.Stop();

                // change state
                LeaktestState = eLeaktestState.eREPROVED_LEAK_BLEED;

                // reset timmer
                testTimer.Stop();
            }
            else if (dP < -TestParameters.tolerance)
            {
                // pressure feeding up
                Regulator.Stop();

                // change state
                LeaktestState = eLeaktestState.eREPROVED_LEAK_FEED;

                // reset timmer
                testTimer.Stop();
            }
            else if (testTimer.ElapsedMilliseconds >= TestParameters.measureTime)
            {
                // approved, stop regulator
                Regulator.Stop();

                // change state
                LeaktestState = eLeaktestState.eAPPROVED;

                // reset timmer
                testTimer.Stop();
            }
        }

        /// <summary>
        /// Other states do nothing, so a pass that runs after stop() or after an ending leaves
        /// everything unchanged.
        /// </summary>
        private void runTest()
        {
            switch (LeaktestState)
            {
                case eLeaktestState.eFILL:
                    fillStep();
                    break;

                case eLeaktestState.eSTAB:
                    stabStep();
                    break;

                case eLeaktestState.eMEAS:
                    measureStep();
                    break;
            }
        }
    }

    /// <summary>
    /// refresh and NotifyPropertyChanged raise PropertyChanged directly on the caller's thread,
    /// with no marshalling.
    /// </summary>
    public class cREPiAutoTunning : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null)); 
        }

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
