/*
 * Keeps a measured flow at a requested setpoint by adjusting the pressure setpoint of a regulator.
 * Each entry in the range table maps a reference flow to the pressure that produces it. Once
 * running, setFlow picks the range whose Io bits match the current digital outputs and sends a
 * first pressure estimate scaled from that range. poll, called repeatedly, waits for the pressure
 * and flow readings to settle, then rescales the pressure by setpoint over measured flow when the
 * flow lies outside the range tolerance. init must run before go, because setFlow uses the
 * regulator and the digital outputs without null checks.
 */
using System;
using System.ComponentModel;


namespace DorsaTra
{
    class cFlowControl
    {
        private cREPi REPi;
        private cInstrument FlowMeter;
        private cDigitalIO DigitalIO;

        /// <summary>
        /// Range whose Flow, Pressure and Tolerance drive every calculation; it starts as the first
        /// table entry and only setFlow switches it.
        /// </summary>
        private cFlowControlRange ActualFlowRange;

        /// <summary>
        /// Requested flow, always stored as a non-negative value.
        /// </summary>
        private Double Setpoint;
        /// <summary>
        /// Holds the last raw flow reading taken by SetPressure or WaitStable, not a difference
        /// from the setpoint.
        /// </summary>
        private Double Error;
        /// <summary>
        /// Pressure currently commanded to the regulator; 0 means none has been sent since
        /// construction or stop, which makes setFlow send a fresh estimate.
        /// </summary>
        private Double SettledPressure;

        private const Double MAX_TOLERANCE = 0.01;

        public BindingList<cFlowControlRange> FlowRanges;

        enum eFlowState
        {
            eIdle,
            eSetPressure,
            eWaitStable
        }

        /// <summary>
        /// Starts as eIdle, the enum's first member, so nothing is sent to the regulator until go.
        /// </summary>
        eFlowState FlowState;

        /// <summary>
        /// Seeds the table with one range so ActualFlowRange has a value before the first setFlow
        /// call.
        /// </summary>
        public cFlowControl()
        {
            FlowRanges = new BindingList<cFlowControlRange>();

            FlowRanges.Add(
            new cFlowControlRange()
            {
                Flow = 200,
                Io = 0,
                Pressure = 400,
                FlowStab = 0.1,
                PresureStab = 0.1,
                Tolerance = 2,
                StabTime = 200
            });

            ActualFlowRange = FlowRanges[0];
        }

        public void init(cREPi aREPi, cInstrument aInstrument, cDigitalIO DigitalIO)
        {
            REPi = aREPi;
            FlowMeter = aInstrument;
            this.DigitalIO = DigitalIO;
        }

        public void setFlow(Double stp)
        {
            // Negative setpoints are used by magnitude, e.g. -50 becomes 50.
            if (stp < 0)
                stp = -stp;

            Setpoint = stp;

            // While idle only the setpoint is stored; go sets a running state and calls setFlow
            // again, which then acts on it.
            if (FlowState == eFlowState.eIdle)
                return;

            // Restores the default range if the bound list was emptied, since the fallback below
            // reads FlowRanges[0].
            if (FlowRanges.Count == 0)
            {
                FlowRanges.Add(
                new cFlowControlRange()
                {
                    Flow = 200,
                    Io = 0,
                    Pressure = 400,
                    FlowStab = 0.1,
                    PresureStab = 0.1,
                    Tolerance = 2,
                    StabTime = 200
                });
            }

            Boolean bFound = false;
            Boolean bSetpoint = false;

            // No pressure has been commanded yet, so an estimate must be sent even when the range
            // does not change.
            if (SettledPressure == 0)
            {
                bSetpoint = true;
            }

            foreach (cFlowControlRange Range in FlowRanges)
            {
                // Only the low five output bits select a range, and the first entry that matches
                // wins, e.g. outputs 0x23 match an entry with Io 0x03.
                if ((Range.Io & 0x1F) == (DigitalIO.getOutputsState() & 0x1F))
                {
                    // A range switch invalidates the current pressure, so a new estimate is sent.
                    if (ActualFlowRange != Range)
                    {
                        ActualFlowRange = Range;
                        bSetpoint = true;
                    }

                    bFound = true;
                    break;
                }
            }

            // With no matching entry the first range is used, but a new estimate is sent only if
            // no pressure was commanded yet.
            if (!bFound)
            {
                if (ActualFlowRange != FlowRanges[0])
                {
                    ActualFlowRange = FlowRanges[0];
                }
            }

            if (bSetpoint)
            {
                // Scales the range's pressure linearly with flow: with the default range (flow 200
                // at pressure 400), a setpoint of 100 gives 100 / 200 * 400 = 200.
                SettledPressure = Setpoint / ActualFlowRange.Flow * ActualFlowRange.Pressure;

                REPi.Setpoint = (Single)SettledPressure;
                REPi.Go();
            }
        }

        /// <summary>
        /// Advances the state machine by one step per call, so it has to be called repeatedly while
        /// running.
        /// </summary>
        public void poll()
        {
            switch (FlowState)
            {
                case eFlowState.eIdle:
                    Idle();
                    break;

                case eFlowState.eSetPressure:
                    SetPressure();
                    break;

                case eFlowState.eWaitStable:
                    WaitStable();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Returns true when idle; otherwise only when both the regulator pressure and the flow
        /// readings are stable and the flow lies within Setpoint ± Tolerance inclusive, e.g. 98 to
        /// 102 for setpoint 100 and tolerance 2.
        /// </summary>
        public Boolean isStable()
        {
            if (FlowState == eFlowState.eIdle)
                return true;

            if (
                    REPi.PressureSensor.SignalStatistics.StableByMaxMinRate &&
                    FlowMeter.SignalStatistics.StableByMaxMinRate &&
                    FlowMeter.getValue() <= Setpoint + ActualFlowRange.Tolerance &&
                    FlowMeter.getValue() >= Setpoint - ActualFlowRange.Tolerance
            )
            {
                return true;
            }

            return false;
        }

        public void go()
        {
            // After pause the regulator runs again at the settled pressure; after stop the settled
            // pressure is 0 and setFlow sends a fresh one.
            if (FlowState == eFlowState.eIdle && SettledPressure != 0 && REPi != null)
            {
                REPi.Go();
            }
            FlowState = eFlowState.eWaitStable;
            setFlow(Setpoint);
        }

        /// <summary>
        /// Keeps SettledPressure, so a later go resumes at the same pressure while the range stays
        /// unchanged.
        /// </summary>
        public void pause()
        {
            FlowState = eFlowState.eIdle;

            if (REPi != null)
            {
                REPi.Pause();
            }
        }

        /// <summary>
        /// Unlike pause, resets the commanded pressure to 0.
        /// </summary>
        public void stop()
        {
            if (REPi != null)
            {
                REPi.Stop();
            }

            FlowState = eFlowState.eIdle;
            SettledPressure = 0;
        }

        private void Idle()
        { }

        /// <summary>
        /// Corrects the pressure proportionally as Setpoint / measured flow * current pressure,
        /// e.g. setpoint 100, measured 80 and pressure 200 give 250. A reading of 0 or below skips
        /// the correction, since it would divide by zero or flip the sign. The state returns to
        /// waiting either way.
        /// </summary>
        private void SetPressure()
        {
            Error = FlowMeter.getValue();

            if (Error > 0 && REPi != null)
            {
                Double NewSetpoint = (Setpoint / Error) * SettledPressure;

                // Net effect is SettledPressure = NewSetpoint.
                SettledPressure += (NewSetpoint - SettledPressure);

                REPi.Setpoint = (Single)SettledPressure;
                REPi.Go();
                // Restarts the pressure statistics so WaitStable judges only samples taken after
                // the new setpoint.
                REPi.PressureSensor.SignalStatistics.Reset();
            }

            FlowState = eFlowState.eWaitStable;
        }

        /// <summary>
        /// Requests a correction only when both signals are stable and the flow lies strictly
        /// outside Setpoint ± Tolerance; inside that band it keeps waiting. A missing regulator or
        /// flow meter drops the controller to idle.
        /// </summary>
        private void WaitStable()
        {
            if (REPi != null && FlowMeter != null)
            {
                if (REPi.PressureSensor.SignalStatistics.StableByMaxMinRate &&
                    FlowMeter.SignalStatistics.StableByMaxMinRate &&
                    (FlowMeter.getValue() > Setpoint + ActualFlowRange.Tolerance ||
                    FlowMeter.getValue() < Setpoint - ActualFlowRange.Tolerance))
                {
                    FlowState = eFlowState.eSetPressure;

                    Error = FlowMeter.getValue();
                }
            }
            else
            {
                FlowState = eFlowState.eIdle;
            }
        }
    }
}
