/*
 * Finds, on a background task, the shortest valve pulse widths that change pressure faster than
 * 0.2 Pa per millisecond, first for feed and then for bleed, under positive pressure or vacuum.
 * start() stores the link and the mode and launches poll(), which runs one state handler every 10
 * ms. Each handler reads the sensor through REPi, sends setpoints and feed/bleed configurations,
 * and sets VQResponseState to pick the next handler. The feed width is searched from zero and
 * again from mid-range, and the smaller one is kept. The bleed width is then searched from
 * mid-range. Results are left in the public properties and in StepLog.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;
using static DorsaTra.cTICPanel;

namespace DorsaTra.AutoTunning
{

    /// <summary>
    /// Callers start a run, poll getState() until it reports eIDLE, eERROR or eDONE, and then read
    /// the width properties and StepLog. All other members are private to the sequence driven by
    /// poll().
    /// </summary>
    class cVQResponseMeter
    {
        /// <summary>
        /// poll() dispatches on the current value. eIDLE, eERROR and eDONE end the loop, and
        /// start() only accepts a new run in one of these three states.
        /// </summary>
        public enum eVQResponseState
        {
            [System.ComponentModel.Description("Parado")]
            eIDLE,
            [System.ComponentModel.Description("Iniciando")]
            eSTART,
            [System.ComponentModel.Description("Regulado em zero")]
            eSET_ZERO,
            [System.ComponentModel.Description("Aguardando regulagem em zero")]
            eWAITING_ZERO,
            [System.ComponentModel.Description("Verificando a resposta em zero")]
            eCHECKING_RESPONSE,
            [System.ComponentModel.Description("Ajustando pressão")]
            eSET_MIDLE,
            [System.ComponentModel.Description("Ajustando pressão")]
            eWAITING_MIDLE,
            [System.ComponentModel.Description("Aguardando estabilizar")]
            eWAITING_MIDLE_STABLE,
            [System.ComponentModel.Description("Verificando a resposta sob pressão")]
            eCHECKING_RESPONSE_MIDLE,
            eSET_MIDLE_BLEED,
            [System.ComponentModel.Description("Ajustando pressão")]
            eWAITING_MIDLE_BLEED,
            [System.ComponentModel.Description("Aguardando estabilizar")]
            eWAITING_MIDLE_STABLE_BLEED,
            [System.ComponentModel.Description("Verificando a resposta sob pressão")]
            eCHECKING_RESPONSE_MIDLE_BLEED,
            [System.ComponentModel.Description("ERRO!")]
            eERROR,
            [System.ComponentModel.Description("Concluído")]
            eDONE,

        }
        /// <summary>
        /// Cleared when each poll() run begins, then filled with one display line per step, holding
        /// the pressures, rates, setpoints and widths used.
        /// </summary>
        public List<StringValue> StepLog = new List<StringValue>();
         /// <summary>
         /// Created anew in each poll() run and restarted at each timed phase. It is stopped before
         /// a rate is computed, so the logged rate and its divisor use the same elapsed time.
         /// </summary>
         Stopwatch VQTimer;
        cREPiTEXNet REPi;
        /// <summary>
        /// Set by stop() and checked by poll() between passes. It is cleared by start() and again
        /// by poll() after it handles the request.
        /// </summary>
        bool needStop;
        /// <summary>
        /// Chosen in start(). When true, setpoints come from NegativeRange and each rate is
        /// negated, so pressure moving away from zero into vacuum counts as positive.
        /// </summary>
        bool isVaccum;
        Task TheTask;
        eVQResponseState VQResponseState;
        /// <summary>
        /// Feed result. It first holds the width found from zero, and is then lowered to the width
        /// found from mid-range if that one is smaller.
        /// </summary>
        public ushort minVQPulseMeasured { get; private set; }
        /// <summary>
        /// Bleed result. It is set to 1300 when the bleed search begins, stays there during the
        /// search, and gets the found width at eDONE.
        /// </summary>
        public ushort minVQPulseMeasuredBleed { get; private set; }
        /// <summary>
        /// Feed width being probed. It starts at 1300, rises in steps of 10 after each failed
        /// window, and is reset to 1300 between the zero search and the mid-range search.
        /// </summary>
        public ushort VQPulseWidth { get; private set; }
        /// <summary>
        /// Bleed width being probed. It starts at 1300 and rises in steps of 10 after each failed
        /// bleed window.
        /// </summary>
        public ushort VQPulseWidthBleed { get; private set; }
        /// <summary>
        /// Pressure at the start of the current timed window. It is read unfiltered, and each rate
        /// in Pa/ms is taken against it.
        /// </summary>
        public float initialPressure { get; private set; }
        /// <summary>
        /// Pressure at the end of the current timed window. It is read unfiltered and logged.
        /// </summary>
        public float finalPressure { get; private set; }


        /// <summary>
        /// Runs on the task created by start(). A handler whose wait is not over returns at once,
        /// so a 2000 ms window costs one short pass after each 10 ms sleep.
        /// </summary>
        void poll()
        {
            // A new Stopwatch for each run, so no handler sees time left over from an earlier run.
            VQTimer = new Stopwatch();
            VQTimer.Start();
            StepLog.Clear();
            // All four tests are evaluated on every pass. Any final state or a pending stop
            // request ends the loop.
            while ((VQResponseState != eVQResponseState.eDONE) &
                  (VQResponseState != eVQResponseState.eIDLE) &
                  (VQResponseState != eVQResponseState.eERROR) &
                  !needStop)
            {
                switch (VQResponseState)
                {
                    case eVQResponseState.eSTART: startVQResponse(); break;

                    case eVQResponseState.eSET_ZERO: setRegulatorToZero(); break;
                    case eVQResponseState.eWAITING_ZERO: waittingZero(); break;
                    case eVQResponseState.eCHECKING_RESPONSE: checkPressure(); break;

                    case eVQResponseState.eSET_MIDLE: setRegulatorToMidle(); break;
                    case eVQResponseState.eWAITING_MIDLE: waittingMiddle(); break;
                    case eVQResponseState.eWAITING_MIDLE_STABLE: waittingMiddleStable(); break;
                    case eVQResponseState.eCHECKING_RESPONSE_MIDLE: checkPressureMidle(); break;


                    case eVQResponseState.eSET_MIDLE_BLEED: setRegulatorToMidleBleed(); break;
                    case eVQResponseState.eWAITING_MIDLE_BLEED: waittingMiddleBleed(); break;
                    case eVQResponseState.eWAITING_MIDLE_STABLE_BLEED: waittingMiddleStableBleed(); break;
                    case eVQResponseState.eCHECKING_RESPONSE_MIDLE_BLEED: checkPressureMidleBleed(); break;




                }
                System.Threading.Thread.Sleep(10);
            }
            // A stop request stops the regulator, ends in IDLE rather than ERROR and clears the
            // flag, so start() can be called again right away.
            if (needStop)
            {
                REPi.regulatorStop();
                VQResponseState = eVQResponseState.eIDLE;
                needStop = false;
                StepLog.Add(new StringValue("Análise interrompida"));
            }
        }

        /// <summary>
        /// Only sets the request, and poll() acts on it after its current pass, so getState() stays
        /// non-final until then. Returns true when a request is pending. In a final state it
        /// returns the current flag without setting it.
        /// </summary>
        public bool stop()
        {
            if (!((VQResponseState == eVQResponseState.eDONE) |
                (VQResponseState == eVQResponseState.eIDLE) |
                (VQResponseState == eVQResponseState.eERROR)))
            {
                needStop = true;
            }
            return needStop;
        }

        /// <summary>
        /// Returns false while a run is active. Otherwise it waits for the old task to leave its
        /// last 10 ms sleep, stores the link and the vacuum mode and starts a new polling task.
        /// </summary>
        public bool start(cREPiTEXNet REPiTEXNet, bool bVaccum)
        {
            if (!((VQResponseState == eVQResponseState.eDONE) |
                 (VQResponseState == eVQResponseState.eIDLE) |
                (VQResponseState == eVQResponseState.eERROR)))
            {
                return false;
            }
            if (TheTask != null)
                TheTask.Wait();
            isVaccum = bVaccum;
            REPi = REPiTEXNet;
            needStop = false;
            VQResponseState = eVQResponseState.eSTART;
            TheTask = new Task(poll);
            TheTask.Start();
            return true;
        }
        /// <summary>
        /// Written by the polling task and read by callers. Once it holds eIDLE, eERROR or eDONE,
        /// the task has left its loop or will leave it after its current sleep.
        /// </summary>
        public eVQResponseState getState()
        {
            return VQResponseState;
        }
        /// <summary>
        /// Reads the curve configuration, configuration and model from the device, then sets both
        /// probe widths to 1300 before the first zeroing step.
        /// </summary>
        void startVQResponse()
        {
            REPi.getCurveConfig();
            REPi.getConfiguration();
            REPi.getModel();
            VQPulseWidth = 1300;
            VQPulseWidthBleed = 1300;
            VQResponseState = eVQResponseState.eSET_ZERO;
            StepLog.Add(new StringValue("Iniciando. Tempo de válvula em "+VQPulseWidth));
        }

        /// <summary>
        /// Every feed probe from zero begins here. The setpoint goes to 0 and the regulator stops,
        /// then the current VQPulseWidth is sent as the feed minimum pulse width and the timer
        /// restarts.
        /// </summary>
        void setRegulatorToZero()
        {
            REPi.setSetpoint(0);
            REPi.regulatorStop();
            setVQPulse(VQPulseWidth);
            VQTimer.Restart();
            VQResponseState = eVQResponseState.eWAITING_ZERO;
            StepLog.Add(new StringValue("Aguardando regulador ir para zero"));
            StepLog.Add(new StringValue("Ajustado tempo de válvula em " + VQPulseWidth + "us"));
        }
        /// <summary>
        /// After just over 10 ms it records the starting pressure and drives the regulator toward
        /// the range limit for the mode: NegativeRange for vacuum, PositiveRange otherwise. It then
        /// starts the timed response window.
        /// </summary>
        void waittingZero()
        {
            if (isVaccum)
            {
                if (VQTimer.ElapsedMilliseconds > 10)
                {
                    initialPressure = REPi.Sensor.UnfilteredPressure;
                    REPi.setSetpoint((float)REPi.LocalSensorProperties.NegativeRange);
                    REPi.regulatorRun();
                    VQTimer.Restart();
                    VQResponseState = eVQResponseState.eCHECKING_RESPONSE;
                    StepLog.Add(new StringValue("Pressão inicial: " + initialPressure+ "Pa"));
                    StepLog.Add(new StringValue("Setpoint do regulador em " + REPi.LocalSensorProperties.NegativeRange+ "Pa"));
                }

            }
            else
            {
                if (VQTimer.ElapsedMilliseconds > 10)
                {
                    initialPressure = REPi.Sensor.UnfilteredPressure;
                    REPi.setSetpoint((float)REPi.LocalSensorProperties.PositiveRange);
                    REPi.regulatorRun();
                    VQTimer.Restart();
                    VQResponseState = eVQResponseState.eCHECKING_RESPONSE;
                    StepLog.Add(new StringValue("Pressão inicial: " + initialPressure+ "Pa"));
                    StepLog.Add(new StringValue("Setpoint do regulador em " + REPi.LocalSensorProperties.PositiveRange+ "Pa"));
                }
            }
        }

        /// <summary>
        /// After a window of just over 2000 ms, the rate is (final - initial) / elapsed ms, negated
        /// for vacuum. Example: going from 0 Pa to 450 Pa over 2001 ms gives about 0.225 Pa/ms,
        /// which is above 0.2, so the current width becomes the feed minimum. Ending at 300 Pa
        /// gives about 0.15, so the width rises by 10 and the zero step repeats.
        /// </summary>
        void checkPressure()
        {
            if (VQTimer.ElapsedMilliseconds > 2000)
            {
                finalPressure = REPi.Sensor.UnfilteredPressure;
                StepLog.Add(new StringValue("Pressão final: " + finalPressure+ "Pa"));
                VQTimer.Stop();
                REPi.regulatorStop();
                // The timer was stopped just above and the window check ensures more than 2000 ms,
                // so the divisor is never zero.
                float deltaP = (finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                StepLog.Add(new StringValue("Taxa de variação: " + deltaP+ "Pa/ms"));
                if (isVaccum)
                    deltaP = -deltaP;
                if (deltaP > 0.2)
                {
                    minVQPulseMeasured = VQPulseWidth;
                    StepLog.Add(new StringValue("Tempo de válvula detectado: " + minVQPulseMeasured+"us"));
                    VQResponseState = eVQResponseState.eSET_MIDLE;
                    // Reset so that the mid-range search probes again from 1300.
                    VQPulseWidth = 1300;
                }
                else
                {
                    // Widths from 1300 to 9990 are tried, 870 in all. The increment that reaches
                    // 10000 ends the run in eERROR instead, so the ushort never overflows.
                    VQPulseWidth = (ushort)(VQPulseWidth + 10);
                    if (VQPulseWidth < 10000)
                    {
                        VQResponseState = eVQResponseState.eSET_ZERO;
                    }
                    else
                    {
                        VQResponseState = eVQResponseState.eERROR;
                        StepLog.Add(new StringValue("Erro. Tempo mínimo de válvula superior a 10000us "));
                    }

                }
            }
        }
        /// <summary>
        /// Reaches half the range using the width already found from zero. The probed VQPulseWidth
        /// is only sent later, by waittingMiddleStable(), once pressure has settled.
        /// </summary>
        void setRegulatorToMidle()
        {
            setVQPulse(minVQPulseMeasured);
            if (isVaccum)
            {
                REPi.setSetpoint((float)REPi.LocalSensorProperties.NegativeRange / 2f);
                REPi.regulatorRun();
                VQResponseState = eVQResponseState.eWAITING_MIDLE;
                StepLog.Add(new StringValue("Setpoint do regulador: " + (float)REPi.LocalSensorProperties.NegativeRange / 2f+"Pa"));
            }
            else
            {
                REPi.setSetpoint((float)REPi.LocalSensorProperties.PositiveRange / 2f);
                REPi.regulatorRun();
                VQResponseState = eVQResponseState.eWAITING_MIDLE;
                StepLog.Add(new StringValue("Setpoint do regulador: " + (float)REPi.LocalSensorProperties.PositiveRange / 2f+"Pa"));
            }
        }
        /// <summary>
        /// Waits until pressure lies inside a window from 10% to 60% of the range, then pauses the
        /// regulator and starts a stability window. Example: PositiveRange 1000 gives range 100 and
        /// sp 500, so the test is 100 &lt; p &lt; 600. NegativeRange -1000 gives -600 &lt; p &lt;
        /// -100.
        /// </summary>
        void waittingMiddle()
        {
            if (isVaccum)
            {
                float range = (float)REPi.LocalSensorProperties.NegativeRange * 0.1f;
                float sp = (float)REPi.LocalSensorProperties.NegativeRange / 2f;
                if (((REPi.Sensor.Pressure < range) & REPi.Sensor.Pressure > (sp + range)))
                {
                    REPi.regulatorPause();
                    VQResponseState = eVQResponseState.eWAITING_MIDLE_STABLE;
                    initialPressure = REPi.Sensor.UnfilteredPressure;
                    VQTimer.Restart();
                    StepLog.Add(new StringValue("Aguardando estabilizar"));
                }
            }
            else
            {
                float range = (float)REPi.LocalSensorProperties.PositiveRange * 0.1f;
                float sp = (float)REPi.LocalSensorProperties.PositiveRange / 2f;
                if (((REPi.Sensor.Pressure > range) & REPi.Sensor.Pressure < (sp + range)))
                {
                    REPi.regulatorPause();
                    VQResponseState = eVQResponseState.eWAITING_MIDLE_STABLE;
                    initialPressure = REPi.Sensor.UnfilteredPressure;
                    VQTimer.Restart();
                    StepLog.Add(new StringValue("Aguardando estabilizar"));
                }
            }
        }
        /// <summary>
        /// After each window of just over 2000 ms it compares the drift with 0.2 Pa/ms, negated for
        /// vacuum. Below that, it sends the probe width, sets the full-range setpoint and starts
        /// the timed response window. Otherwise it restarts the window from the current pressure,
        /// and it keeps doing so for as long as the drift stays at 0.2 or above.
        /// </summary>
        void waittingMiddleStable()
        {
            if (isVaccum)
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    float deltaP = -(finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    if (deltaP < 0.2f)
                    {
                        setVQPulse(VQPulseWidth);
                        REPi.setSetpoint((float)REPi.LocalSensorProperties.NegativeRange);
                        REPi.regulatorRun();
                        VQTimer.Restart();
                        VQResponseState = eVQResponseState.eCHECKING_RESPONSE_MIDLE;
                        // Read after regulatorRun(), so the rate is measured from the pressure at
                        // the moment the probe begins.
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        StepLog.Add(new StringValue("Ajustado tempo de válvula em " + VQPulseWidth + "us"));
                        StepLog.Add(new StringValue("Setpoint do regulador: " + (float)REPi.LocalSensorProperties.NegativeRange+"Pa"));
                        StepLog.Add(new StringValue("Pressão inicial: " + initialPressure+"Pa"));
                    }
                    else
                    {
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        VQTimer.Restart();
                    }
                }
            }
            else
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    float deltaP = (finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    if (deltaP < 0.2f)
                    {
                        setVQPulse(VQPulseWidth);
                        REPi.setSetpoint((float)REPi.LocalSensorProperties.PositiveRange);
                        REPi.regulatorRun();
                        VQTimer.Restart();
                        VQResponseState = eVQResponseState.eCHECKING_RESPONSE_MIDLE;
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        StepLog.Add(new StringValue("Ajustado tempo de válvula em " + VQPulseWidth+ "us"));
                        StepLog.Add(new StringValue("Setpoint do regulador: " + (float)REPi.LocalSensorProperties.PositiveRange+"Pa"));
                        StepLog.Add(new StringValue("Pressão inicial: " + initialPressure+"Pa"));
                    }
                    else
                    {
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        VQTimer.Restart();
                    }
                }
            }
        }
        /// <summary>
        /// Applies the same rate test as checkPressure(), but pauses the regulator instead of
        /// stopping it. A failure returns to eSET_MIDLE, so pressure is brought back to half range
        /// before the next width is tried. Example: going from 500 Pa to 900 Pa over 2001 ms gives
        /// about 0.1999 Pa/ms, which is not above 0.2, so the width rises by 10.
        /// </summary>
        void checkPressureMidle()
        {
            if (isVaccum)
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    StepLog.Add(new StringValue("Pressão final: " + finalPressure+"Pa"));
                    VQTimer.Stop();
                    REPi.regulatorPause();
                    float deltaP = -(finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    StepLog.Add(new StringValue("Taxa de variação: " + deltaP+"Pa/ms"));

                    if (deltaP > 0.2)
                    {
                        // Keeps the smaller of the width found from zero and the one found here,
                        // then sets both bleed widths to 1300 for the bleed search.
                        minVQPulseMeasured = Math.Min(minVQPulseMeasured, VQPulseWidth);
                        VQResponseState = eVQResponseState.eSET_MIDLE_BLEED;
                        VQPulseWidthBleed = 1300;
                        minVQPulseMeasuredBleed = 1300;
                        StepLog.Add(new StringValue("Concluido. Tempo mínimo de válvula: " + minVQPulseMeasured+"us"));
                    }
                    else
                    {
                        // Same limit as the zero search: 9990 is the last width tried, and
                        // reaching 10000 ends in eERROR.
                        VQPulseWidth = (ushort)(VQPulseWidth + 10);
                        if (VQPulseWidth < 10000)
                        {
                            VQResponseState = eVQResponseState.eSET_MIDLE;
                        }
                        else
                        {
                            VQResponseState = eVQResponseState.eERROR;
                            StepLog.Add(new StringValue("Erro. Tempo mínimo de válvula superior a 10000us "));
                        }
                    }
                }
            }
            else
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    StepLog.Add(new StringValue("Pressão final: " + finalPressure+"Pa"));
                    VQTimer.Stop();
                    REPi.regulatorPause();
                    float deltaP = (finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    StepLog.Add(new StringValue("Taxa de variação: " + deltaP+"Pa/ms"));
                    if (deltaP > 0.2)
                    {
                        minVQPulseMeasured = Math.Min(minVQPulseMeasured, VQPulseWidth);
                        VQResponseState = eVQResponseState.eSET_MIDLE_BLEED;
                        VQPulseWidthBleed = 1300;
                        minVQPulseMeasuredBleed = 1300;
                        StepLog.Add(new StringValue("Concluido. Tempo mínimo de válvula: " + minVQPulseMeasured+"us"));
                    }
                    else
                    {
                        VQPulseWidth = (ushort)(VQPulseWidth + 10);
                        if (VQPulseWidth < 10000)
                        {
                            VQResponseState = eVQResponseState.eSET_MIDLE;
                        }
                        else
                        {
                            VQResponseState = eVQResponseState.eERROR;
                            StepLog.Add(new StringValue("Erro. Tempo mínimo de válvula superior a 10000us "));
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Brings pressure back to half the range. The bleed minimum is set to
        /// minVQPulseMeasuredBleed, which holds 1300 during the whole search, and setVQPulseBleed()
        /// sets the feed minimum to the current VQPulseWidth.
        /// </summary>
        void setRegulatorToMidleBleed()
        {
            if (isVaccum)
            {
                setVQPulseBleed(minVQPulseMeasuredBleed);
                REPi.setSetpoint((float)REPi.LocalSensorProperties.NegativeRange / 2f);
                REPi.regulatorRun();
                VQResponseState = eVQResponseState.eWAITING_MIDLE_BLEED;
                StepLog.Add(new StringValue("Setpoint do regulador bleed: " + (float)REPi.LocalSensorProperties.NegativeRange / 2f+"Pa"));
            }
            else
            {
                setVQPulseBleed(minVQPulseMeasuredBleed);
                REPi.setSetpoint((float)REPi.LocalSensorProperties.PositiveRange / 2f);
                REPi.regulatorRun();
                VQResponseState = eVQResponseState.eWAITING_MIDLE_BLEED;
                StepLog.Add(new StringValue("Setpoint do regulador bleed: " + (float)REPi.LocalSensorProperties.PositiveRange / 2f+"Pa"));
            }
        }
        /// <summary>
        /// Uses the same 10% to 60% window as waittingMiddle(). Once pressure is inside it, the
        /// sequence moves to the bleed stability check.
        /// </summary>
        void waittingMiddleBleed()
        {
            if (isVaccum)
            {
                float range = (float)REPi.LocalSensorProperties.NegativeRange * 0.1f;
                float sp = (float)REPi.LocalSensorProperties.NegativeRange / 2f;
                if (((REPi.Sensor.Pressure < range) & REPi.Sensor.Pressure > (sp + range)))
                {
                    REPi.regulatorPause();
                    VQResponseState = eVQResponseState.eWAITING_MIDLE_STABLE_BLEED;
                    initialPressure = REPi.Sensor.UnfilteredPressure;
                    VQTimer.Restart();
                    StepLog.Add(new StringValue("Aguardando estabilizar bleed"));
                }
            }
            else
            {
                float range = (float)REPi.LocalSensorProperties.PositiveRange * 0.1f;
                float sp = (float)REPi.LocalSensorProperties.PositiveRange / 2f;
                if (((REPi.Sensor.Pressure > range) & REPi.Sensor.Pressure < (sp + range)))
                {
                    REPi.regulatorPause();
                    VQResponseState = eVQResponseState.eWAITING_MIDLE_STABLE_BLEED;
                    initialPressure = REPi.Sensor.UnfilteredPressure;
                    VQTimer.Restart();
                    StepLog.Add(new StringValue("Aguardando estabilizar bleed"));
                }
            }
        }
        /// <summary>
        /// Accepts a window whose rate is above -0.2 Pa/ms, negated for vacuum. Only pressure
        /// moving toward zero faster than that keeps it waiting, and drift away from zero of any
        /// size passes. On acceptance it sends the probed bleed width and starts the timed bleed
        /// window.
        /// </summary>
        void waittingMiddleStableBleed()
        {
            if (isVaccum)
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    float deltaP = -(finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    if (deltaP > -0.2f)
                    {
                        setVQPulseBleed(VQPulseWidthBleed);
                        // 10% of the range is closer to zero than the current pressure near half
                        // range, so reaching this setpoint means the pressure magnitude has to
                        // fall.
                        REPi.setSetpoint((float)REPi.LocalSensorProperties.NegativeRange * 0.1f);
                        REPi.regulatorRun();
                        VQTimer.Restart();
                        VQResponseState = eVQResponseState.eCHECKING_RESPONSE_MIDLE_BLEED;
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        StepLog.Add(new StringValue("Bleed Ajustado tempo de válvula em " + VQPulseWidthBleed+"us"));
                        StepLog.Add(new StringValue("Bleed Setpoint do regulador: " + (float)REPi.LocalSensorProperties.NegativeRange * 0.1f+"Pa"));
                        StepLog.Add(new StringValue("Bleed Pressão inicial: " + initialPressure+"Pa"));
                    }
                    else
                    {
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        VQTimer.Restart();
                    }
                }
            }
            else
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    float deltaP = (finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    if (deltaP > -0.2f)
                    {
                        setVQPulseBleed(VQPulseWidthBleed);
                        REPi.setSetpoint((float)REPi.LocalSensorProperties.PositiveRange * 0.1f);
                        REPi.regulatorRun();
                        VQTimer.Restart();
                        VQResponseState = eVQResponseState.eCHECKING_RESPONSE_MIDLE_BLEED;
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        StepLog.Add(new StringValue("Bleed Ajustado tempo de válvula em " + VQPulseWidthBleed+"us"));
                        StepLog.Add(new StringValue("Bleed Setpoint do regulador: " + (float)REPi.LocalSensorProperties.PositiveRange * 0.1f+"Pa"));
                        StepLog.Add(new StringValue("Bleed Pressão inicial: " + initialPressure+"Pa"));
                    }
                    else
                    {
                        initialPressure = REPi.Sensor.UnfilteredPressure;
                        VQTimer.Restart();
                    }
                }
            }
        }
        /// <summary>
        /// Passes when pressure moves toward zero faster than 0.2 Pa/ms, which is a rate below -0.2
        /// after the vacuum sign change. Example for vacuum: going from -500 Pa to -50 Pa over 2001
        /// ms gives about -0.225 and ends in eDONE with the current bleed width. Otherwise the
        /// bleed width rises by 10 and the cycle returns to eSET_MIDLE_BLEED, under the same 10000
        /// limit.
        /// </summary>
        void checkPressureMidleBleed()
        {
            if (isVaccum)
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    StepLog.Add(new StringValue("Bleed Pressão final: " + finalPressure+"Pa"));
                    VQTimer.Stop();
                    REPi.regulatorPause();
                    float deltaP = -(finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    StepLog.Add(new StringValue("Bleed Taxa de variação: " + deltaP+"Pa/ms"));
                    if (deltaP < -0.2)
                    {
                        minVQPulseMeasuredBleed = VQPulseWidthBleed;
                        
                        // Reaching eDONE ends poll() after this pass. minVQPulseMeasured and
                        // minVQPulseMeasuredBleed then hold the run's results.
                        VQResponseState = eVQResponseState.eDONE;
                        StepLog.Add(new StringValue("Concluido. Tempo mínimo de válvula de bleed: " + minVQPulseMeasuredBleed+"us"));
                    }
                    else
                    {
                        VQPulseWidthBleed = (ushort)(VQPulseWidthBleed + 10);
                        if (VQPulseWidthBleed < 10000)
                        {
                            VQResponseState = eVQResponseState.eSET_MIDLE_BLEED;
                        }
                        else
                        {
                            VQResponseState = eVQResponseState.eERROR;
                            StepLog.Add(new StringValue("Erro. Tempo mínimo de válvula superior a 10000us "));
                        }
                    }
                }
            }
            else
            {
                if (VQTimer.ElapsedMilliseconds > 2000)
                {
                    finalPressure = REPi.Sensor.UnfilteredPressure;
                    StepLog.Add(new StringValue("Bleed Pressão final: " + finalPressure+"Pa"));
                    VQTimer.Stop();
                    REPi.regulatorPause();
                    float deltaP = (finalPressure - initialPressure) / VQTimer.ElapsedMilliseconds;
                    StepLog.Add(new StringValue("Bleed Taxa de variação: " + deltaP+"Pa/ms"));
                    if (deltaP < -0.2)
                    {
                        minVQPulseMeasuredBleed = VQPulseWidthBleed;
                    

                        VQResponseState = eVQResponseState.eDONE;
                        StepLog.Add(new StringValue("Concluido. Tempo mínimo de válvula de bleed: " + minVQPulseMeasuredBleed+"us"));
                    }
                    else
                    {
                        VQPulseWidthBleed = (ushort)(VQPulseWidthBleed + 10);
                        if (VQPulseWidthBleed < 10000)
                        {
                            VQResponseState = eVQResponseState.eSET_MIDLE_BLEED;
                        }
                        else
                        {
                            VQResponseState = eVQResponseState.eERROR;
                            StepLog.Add(new StringValue("Erro. Tempo mínimo de válvula superior a 10000us "));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a feed/bleed configuration with every acceleration and deceleration term at 0, a
        /// maximum pulse width of 10000 and minPulseWidth set to the given width. It returns the
        /// result of SetFeedBleedConfig(). Tolerance is 10% of the range and overshoot tolerance is
        /// 12%, both made positive in vacuum by negating NegativeRange. Example: NegativeRange
        /// -1000 gives 100 and 120.
        /// </summary>
        bool setVQPulse(ushort VQPulseWidth)
        {

            if (isVaccum)
            {
                cREPiTEXNetFeedBleed config = new cREPiTEXNetFeedBleed();
                config.accDeltaHigh = 0f;
                config.accDeltaMed = 0f;
                config.accHighInc = 0;
                config.accLowInc = 0;
                config.accMedInc = 0;
                config.deaccDeltaHigh = 0f;
                config.deaccDeltaMed = 0f;
                config.deaccHighDec = 0;
                config.deaccLowDec = 0;
                config.deaccMedDec = 0;
                config.deadRange = 0f;
                config.maxAllowedSpeed = 10000f;
                config.maxPulseWidth = 10000;
                config.minAllowedSpeed = 1f;
                config.minPulseWidth = VQPulseWidth;
                config.riseTime = 100f;
                config.tolerance = -(float)REPi.LocalSensorProperties.NegativeRange * 0.1f;
                config.toleranceOvershoot = (-(float)REPi.LocalSensorProperties.NegativeRange * 0.1f * 1.2f);
                config.speedToConsiderAcc = 0f;
                return REPi.SetFeedBleedConfig(config);
            }
            else
            {
                cREPiTEXNetFeedBleed config = new cREPiTEXNetFeedBleed();
                config.accDeltaHigh = 0f;
                config.accDeltaMed = 0f;
                config.accHighInc = 0;
                config.accLowInc = 0;
                config.accMedInc = 0;
                config.deaccDeltaHigh = 0f;
                config.deaccDeltaMed = 0f;
                config.deaccHighDec = 0;
                config.deaccLowDec = 0;
                config.deaccMedDec = 0;
                config.deadRange = 0f;
                config.maxAllowedSpeed = 10000f;
                config.maxPulseWidth = 10000;
                config.minAllowedSpeed = 1f;
                config.minPulseWidth = VQPulseWidth;
                config.riseTime = 100f;
                config.tolerance = (float)REPi.LocalSensorProperties.PositiveRange * 0.1f;
                config.toleranceOvershoot = ((float)REPi.LocalSensorProperties.PositiveRange * 0.1f * 1.2f);
                config.speedToConsiderAcc = 0f;
                return REPi.SetFeedBleedConfig(config);
            }
        }
        /// <summary>
        /// Builds the same configuration as setVQPulse(). Here the parameter, which shadows the
        /// VQPulseWidth property, goes to minPulseWidthBleed, while this.VQPulseWidth supplies the
        /// feed minimum.
        /// </summary>
        bool setVQPulseBleed(ushort VQPulseWidth)
        {

            if (isVaccum)
            {
                cREPiTEXNetFeedBleed config = new cREPiTEXNetFeedBleed();
                config.accDeltaHigh = 0f;
                config.accDeltaMed = 0f;
                config.accHighInc = 0;
                config.accLowInc = 0;
                config.accMedInc = 0;
                config.deaccDeltaHigh = 0f;
                config.deaccDeltaMed = 0f;
                config.deaccHighDec = 0;
                config.deaccLowDec = 0;
                config.deaccMedDec = 0;
                config.deadRange = 0f;
                config.maxAllowedSpeed = 10000f;
                config.maxPulseWidth = 10000;
                config.minAllowedSpeed = 1f;
                config.minPulseWidth = this.VQPulseWidth;
                config.minPulseWidthBleed = VQPulseWidth;
                config.riseTime = 100f;
                config.tolerance = -((float)REPi.LocalSensorProperties.NegativeRange * 0.1f);
                config.toleranceOvershoot = (-((float)REPi.LocalSensorProperties.NegativeRange * 0.1f) * 1.2f);
                config.speedToConsiderAcc = 0f;
                return REPi.SetFeedBleedConfig(config);
            }
            else
            {
                cREPiTEXNetFeedBleed config = new cREPiTEXNetFeedBleed();
                config.accDeltaHigh = 0f;
                config.accDeltaMed = 0f;
                config.accHighInc = 0;
                config.accLowInc = 0;
                config.accMedInc = 0;
                config.deaccDeltaHigh = 0f;
                config.deaccDeltaMed = 0f;
                config.deaccHighDec = 0;
                config.deaccLowDec = 0;
                config.deaccMedDec = 0;
                config.deadRange = 0f;
                config.maxAllowedSpeed = 10000f;
                config.maxPulseWidth = 10000;
                config.minAllowedSpeed = 1f;
                config.minPulseWidth = this.VQPulseWidth;
                config.minPulseWidthBleed = VQPulseWidth;
                config.riseTime = 100f;
                config.tolerance = (float)REPi.LocalSensorProperties.PositiveRange * 0.1f;
                config.toleranceOvershoot = ((float)REPi.LocalSensorProperties.PositiveRange * 0.1f * 1.2f);
                config.speedToConsiderAcc = 0f;
                return REPi.SetFeedBleedConfig(config);
            }
        }

    }
}
