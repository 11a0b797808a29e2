/*
 * Measures the peak pressure noise while the regulator holds a zero setpoint, as a state machine
 * that runs on a background task. start() clears the stop flag, sets eSTART and launches poll(),
 * which calls one step handler every 10 ms. Each handler configures REPi or checks the timer, then
 * advances NoiseMeterState. When the state reaches eDONE the peak is stored in NoiseMeter, and
 * getState() lets callers follow the steps while the task runs.
 */
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTra.AutoTunning
{
    partial class cNoiseMeter
    {
        /// <summary>
        /// Returns false while a measurement is running. Otherwise it waits for the old task to
        /// leave its last 10 ms sleep and starts a new polling task from eSTART.
        /// </summary>
        public bool start(cREPiTEXNet REPiTEXNet)
        {
            if (NoiseMeterState != eNoiseMeterState.eDONE && NoiseMeterState != eNoiseMeterState.eIDLE && NoiseMeterState != eNoiseMeterState.eERROR)
            {
                return false;
            }
            if (TheTask != null)
                TheTask.Wait();
            REPi = REPiTEXNet;
            needStop = false;
            NoiseMeterState = eNoiseMeterState.eSTART;
            TheTask = new Task(poll);
            TheTask.Start();
            return true;
        }

        /// <summary>
        /// Only raises needStop while a measurement is active, and poll() acts on it after its
        /// current pass. Returns true when a request is pending, including one just set. In eIDLE,
        /// eDONE or eERROR it returns the current flag without setting it.
        /// </summary>
        internal bool stop()
        {
            if (NoiseMeterState != eNoiseMeterState.eDONE && NoiseMeterState != eNoiseMeterState.eIDLE && NoiseMeterState != eNoiseMeterState.eERROR)
            {
                needStop = true;
            }
            return needStop;
        }

        public eNoiseMeterState getState()
        {
            return NoiseMeterState;
        }
        /// <summary>
        /// Passes run 10 ms apart until DONE, IDLE, ERROR or a stop request.
        /// </summary>
        void poll()
        {
            while (NoiseMeterState != eNoiseMeterState.eDONE & NoiseMeterState != eNoiseMeterState.eIDLE & NoiseMeterState != eNoiseMeterState.eERROR & needStop == false)
            {
                switch (NoiseMeterState)
                {
                    case eNoiseMeterState.eSTART: startNoiseTest(); break;
                    case eNoiseMeterState.eSET_ZERO: setRegulatorToZero(); break;
                    case eNoiseMeterState.eWAITING_ZERO: waittingZero(); break;
                    case eNoiseMeterState.eCHECKING_NOISE: checkNoice(); break;

                }
                System.Threading.Thread.Sleep(10);
            }
            // A stop request stops the regulator, ends in IDLE and clears the flag, so start() can
            // be called again.
            if (needStop)
            {
                REPi.regulatorStop();
                NoiseMeterState = eNoiseMeterState.eIDLE;
                needStop = false;
            }
        }
        /// <summary>
        /// Sets the regulator's general parameters for the test: acceleration range 0, acceleration
        /// time 1, binary filter off, pressure sensor on and velocity type 0. It then moves on to
        /// zeroing.
        /// </summary>
        void startNoiseTest()
        {
            double pressureValue = REPi.Sensor.Pressure;
            double sensorMinVal = REPi.LocalSensorProperties.NegativeRange;

            REPi.generalParameters.accelerationRange = 0f;
            REPi.generalParameters.accelerationTime = 1;
            REPi.generalParameters.isBinaryFilter = false;
            REPi.generalParameters.usePressureSensor = true;
            REPi.generalParameters.velocityType = 0;
            NoiseMeterState = eNoiseMeterState.eSET_ZERO;
        }

        /// <summary>
        /// Stops the regulator at setpoint 0, then sends the transition settings and the autotuning
        /// configuration. It also restarts the timer that waittingZero() checks.
        /// </summary>
        void setRegulatorToZero()
        {
            REPi.setSetpoint(0);
            REPi.regulatorStop();
            REPi.SetTransitionStatus(100, 10, 0, 100, 10);
            timer.Restart();
            REPi.Descriptors.Configuration.writeAutotuningConfig();
            NoiseMeterState = eNoiseMeterState.eWAITING_ZERO;
        }
        /// <summary>
        /// After just over 100 ms it clears the previous peak, runs the regulator and starts the
        /// first 500 ms check window with checkCount at 0.
        /// </summary>
        void waittingZero()
        {
            if (timer.ElapsedMilliseconds > 100)
            {
                highestNoise = 0;
                REPi.regulatorRun();
                timer.Restart();
                checkCount = 0;
                NoiseMeterState = eNoiseMeterState.eCHECKING_NOISE;
            }
        }

        /// <summary>
        /// Keeps the largest PressureNoise seen, sampling once per 10 ms pass. Each window of just
        /// over 500 ms adds one to checkCount. Windows 1 to 3 restart the timer, and the 4th stops
        /// the regulator and publishes the peak, so a test lasts about 2 s after the regulator
        /// starts.
        /// </summary>
        void checkNoice()
        {
            double noise = REPi.Sensor.PressureNoise;
            if (highestNoise < noise)
            {
                highestNoise = noise;
            }
            if (timer.ElapsedMilliseconds > 500)
            {
                checkCount++;
                if (checkCount > 3)
                {
                    REPi.regulatorStop();
                    NoiseMeter = highestNoise;
                    NoiseMeterState = eNoiseMeterState.eDONE;
                }
                else
                {
                    timer.Restart();
                }
            }
        }
    }
    /// <summary>
    /// The Description attribute on each state holds its display text, and eSET_ZERO and
    /// eWAITING_ZERO show the same text. eIDLE, eERROR and eDONE are the states in which start()
    /// accepts a new run.
    /// </summary>
    enum eNoiseMeterState
    {
        [System.ComponentModel.Description("Parado")]
        eIDLE,
        [System.ComponentModel.Description("Iniciando")]
        eSTART,
        [System.ComponentModel.Description("Indo para zero")]
        eSET_ZERO,
        [System.ComponentModel.Description("Indo para zero")]
        eWAITING_ZERO,
        [System.ComponentModel.Description("Analisando o ruído")]
        eCHECKING_NOISE,
        [System.ComponentModel.Description("ERRO!")]
        eERROR,
        [System.ComponentModel.Description("Concluído")]
        eDONE
    }
}
