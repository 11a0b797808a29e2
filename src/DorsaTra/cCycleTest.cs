/*
 * Runs repeated pressure cycles on a REPiTEXNet device as a state machine advanced only by calls
 * to poll. start moves from idle to running and clears the recorded tests. Each cycle stops the
 * regulator, waits 2 s, opens a new cSampler, then applies each entry of Setpoints in order for
 * its Seconds before ending that sampler and starting again. While a sampler runs, poll also
 * records pressure, unit, temperature and elapsed cycle time about every SamplingTime ms, and stop
 * ends the active sampler and returns to idle.
 */
using System.Diagnostics;

using LandaTra;

namespace DorsaTra
{
    public class cCycleTest
    {
        private enum eStepState
        {
            eSTARTING,
            eSTART_DELAY,
            eSET_SETPOINT,
            eWAIT_STEP,
            eEND
        }

        /// <summary>
        /// stepIdx indexes Setpoints within the current cycle; cycleIdx numbers cycles from 1
        /// through a pre-increment.
        /// </summary>
        private int stepIdx;
        private int cycleIdx;
        private eCycleTestState state;
        private eStepState StepState;

        private cSampler CurrentSampler;

        private Stopwatch    StepTimer = new Stopwatch();
        private Stopwatch   CycleTimer = new Stopwatch();
        private Stopwatch  SampleTimer = new Stopwatch();

        public SafeBindingList<cCycleTestSetpoint>  Setpoints { get; set; }
        public SafeBindingList<cSampler>                Tests { get; set; }
        public cREPiTEXNet                               REPi { get; set; }
        /// <summary>
        /// Gap in milliseconds that must be exceeded before the next sample, so the real spacing
        /// also depends on how often poll is called.
        /// </summary>
        public int                                 SamplingTime { get; set; } = 100;

        public eCycleTestState State
        {
            get { return state; }
        }

        public cCycleTest()
        {
            Setpoints = new SafeBindingList<cCycleTestSetpoint>();
            Tests = new SafeBindingList<cSampler>();
            cycleIdx = 0;
        }

        public cSampler Sampler
        {
            get { return CurrentSampler; }
        }

        /// <summary>
        /// Has no effect unless idle, so a second call does not reset a running test.
        /// </summary>
        public void start()
        {
            if (this.state == eCycleTestState.eIDLE)
            {
                StepTimer.Restart();
                stepIdx = 0;
                cycleIdx = 0;
                this.state = eCycleTestState.eRUNNING;
                this.StepState = eStepState.eSTARTING;
                this.Tests.Clear();
            }
        }

        /// <summary>
        /// Ends the sampler before going idle so its recording is closed; has no effect unless
        /// running.
        /// </summary>
        public void stop()
        {
            if (this.state == eCycleTestState.eRUNNING)
            {
                CurrentSampler?.end();
                this.state = eCycleTestState.eIDLE;
                this.StepState = eStepState.eEND;
            }
        }

        public void poll()
        {
            // Sampling is checked before and apart from the state machine, so it goes on for
            // whichever sampler is still running.
            if (CurrentSampler != null)
                if (CurrentSampler.isRunning)
                    if (SampleTimer.ElapsedMilliseconds > SamplingTime)
                    {
                        SampleTimer.Restart();
                        CurrentSampler.add(REPi.Sensor.UnfilteredPressure, REPi.Sensor.Unit, REPi.TemperatureSensor.UnfilteredTemperature, CycleTimer.ElapsedMilliseconds);
                    }

            if (this.state == eCycleTestState.eRUNNING)
            {
                switch (StepState)
                {
                    case eStepState.eEND:
                        return;

                    case eStepState.eSTARTING:
                        this.REPi.regulatorStop();
                        StepTimer.Restart();
                        StepState = eStepState.eSTART_DELAY;
                        break;

                    case eStepState.eSTART_DELAY:
                        // The 2000 ms delay follows regulatorStop. A sample stamped 0 is then
                        // taken at once, so each test begins with a reading at cycle start.
                        if (StepTimer.ElapsedMilliseconds > 2000)
                        {
                            CurrentSampler = new cSampler();
                            CurrentSampler.start(++cycleIdx);
                            CycleTimer.Restart();
                            SampleTimer.Restart();
                            Tests.Add(CurrentSampler);
                            CurrentSampler.add(REPi.Sensor.UnfilteredPressure, REPi.Sensor.Unit, REPi.TemperatureSensor.UnfilteredTemperature, 0);
                            StepState = eStepState.eSET_SETPOINT;
                            stepIdx = 0;
                            break;
                        }
                        else
                            break;

                    case eStepState.eSET_SETPOINT:
                        // Setpoints needs at least one entry here, since stepIdx is 0 on the first
                        // entry. The value is narrowed to float for the device.
                        this.REPi.setSetpoint((float)this.Setpoints[stepIdx].Setpoint);
                        this.REPi.regulatorRun();
                        StepState = eStepState.eWAIT_STEP;
                        StepTimer.Restart();
                        break;

                    case eStepState.eWAIT_STEP:
                        // Seconds is compared in milliseconds: a 5 s step ends once StepTimer
                        // passes 5000. After the last step the sampler ends and eSTARTING begins
                        // the next cycle, so cycles repeat until stop.
                        if (StepTimer.ElapsedMilliseconds > Setpoints[stepIdx].Seconds * 1000)
                        {
                            stepIdx++;
                            if (stepIdx >= Setpoints.Count)
                            {
                                CurrentSampler.end();
                                StepState = eStepState.eSTARTING;
                            }
                            else
                            {
                                StepState = eStepState.eSET_SETPOINT;
                            }
                        }
                        break;

                }
            }
        }
    }
}
