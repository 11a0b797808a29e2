/*
 * Runs a pressure adjustment over a list of units as a state machine advanced one step per Poll
 * call, with AdjustStep selecting the step. Start picks the first pressure point that matches the
 * direction and sensor mask, then starts the units. Each point then passes through valve outputs,
 * a one-second delay, regulator commands, waiting for stable readings, an optional exhaust, and
 * NextStep, which seeks the next matching point. Finish computes and sends coefficients, saves,
 * updates flags, makes the outputs safe and raises OnFinish. The caller must set the public
 * sensor, regulator, configuration and output fields first; the two delay steps share OutputTimer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using LandaTra;

namespace DorsaTra
{
    #region cPressureAdjustProcedure
    [Serializable]
    public class cPressureAdjustProcedure
    {
        #region Precessure Adjust Generic Pins
        /// <summary>
        /// Bit masks within the 16-bit word written to DigitalOutput; every output step starts from
        /// the point's own Outputs word and forces these bits according to the setpoint sign and
        /// exhaust phase.
        /// </summary>
        static ushort POSITIVE_VALVE = 128;
        static ushort NEGATIVE_VALVE = 64;
        static ushort EXHAUST_VALVE = 32;
        #endregion

        #region Events

        /// <summary>
        /// Finish raises this exactly once per run and passes null as the event data, so handlers
        /// must not read e.
        /// </summary>
        public delegate void OnFinishEvent(object sender, PressureAdjustEventArgs e);
        public event OnFinishEvent OnFinish;
        #endregion
        #region Constructors
        /// <summary>
        /// Starts in standby with a running timer and six default points at setpoints 0 to 500000
        /// in steps of 100000. The AddingNew handler is attached only after them, so these six do
        /// not receive the reference sensor's stability thresholds.
        /// </summary>
        public cPressureAdjustProcedure()
        {
            AdjustStep = ePressureAdjustStep.eSTAND_BY;
            AdjustPoints = new LandaTra.SafeBindingList<cPressurePoint>();
            REPiTEXNetToAdjust = new LandaTra.SafeBindingList<cREPiTEXNetToAdjust>();
            OutputTimer = new Stopwatch();
            OutputTimer.Start();
            AdjustPoints.Add(new cPressurePoint(0.0f, true, false, 1, 200, 100, 100d, 200));
            AdjustPoints.Add(new cPressurePoint(100000.0f, true, false, 0, 200, 100, 100d, 200));
            AdjustPoints.Add(new cPressurePoint(200000.0f, true, false, 0, 200, 100, 100d, 200));
            AdjustPoints.Add(new cPressurePoint(300000.0f, true, false, 0, 200, 100, 100d, 200));
            AdjustPoints.Add(new cPressurePoint(400000.0f, true, false, 0, 200, 100, 100d, 200));
            AdjustPoints.Add(new cPressurePoint(500000.0f, true, false, 0, 200, 100, 100d, 200));
            AdjustPoints.AddingNew += AdjustPoints_AddingNew;
        }

        /// <summary>
        /// Gives points created through the list's AddNew the reference sensor's current stability
        /// thresholds; with no reference sensor or statistics, the point keeps its own defaults.
        /// </summary>
        private void AdjustPoints_AddingNew(object sender, AddingNewEventArgs e)
        {
            if (ReferenceSensor != null)
                if (ReferenceSensor.SignalStatistics != null)
                {
                    // If no handler supplied an object, a default point is created here so the
                    // thresholds can be applied; an object of another type is left untouched.
                    if (e.NewObject == null)
                        e.NewObject = new cPressurePoint();
                    cPressurePoint point = e.NewObject as cPressurePoint;
                    if (point != null)
                    {
                        point.DeltaToConsiderStable = ReferenceSensor.SignalStatistics.DeltaToConsiderStable;
                        point.RateToConsiderStable = ReferenceSensor.SignalStatistics.RateToConsiderStable;
                        point.TimeToConsiderStable = ReferenceSensor.SignalStatistics.TimeToConsiderStable;

                    }
                }
        }
        #endregion

        #region Queries
        /// <summary>
        /// Copies the temperature coefficient and ranges from Configuration for each sensor
        /// selected in SensorIDToAdjust, then unlocks each unit and sets its model. A unit that
        /// fails is only marked as error here; WaitStab and Finish act on that status, and this
        /// step always moves on to the outputs.
        /// </summary>
        private void SetConfigurations()
        {
            foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
            {
                if ((SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    REPiTEXNetToAdjust.REPiTEXNet.LocalSensorProperties.TemperatureCoef = Configuration.LocalSensorProperties.TemperatureCoef;
                    REPiTEXNetToAdjust.REPiTEXNet.LocalSensorProperties.PositiveRange = Configuration.LocalSensorProperties.PositiveRange;
                    REPiTEXNetToAdjust.REPiTEXNet.LocalSensorProperties.NegativeRange = Configuration.LocalSensorProperties.NegativeRange;
                }
                if ((SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    REPiTEXNetToAdjust.REPiTEXNet.RemoteSensorProperties.TemperatureCoef = Configuration.RemoteSensorProperties.TemperatureCoef;
                    REPiTEXNetToAdjust.REPiTEXNet.RemoteSensorProperties.PositiveRange = Configuration.RemoteSensorProperties.PositiveRange;
                    REPiTEXNetToAdjust.REPiTEXNet.RemoteSensorProperties.NegativeRange = Configuration.RemoteSensorProperties.NegativeRange;
                }
                // Because of the short-circuit, setModel is not attempted when setLocked(false)
                // fails.
                if (!(REPiTEXNetToAdjust.REPiTEXNet.setLocked(false) && REPiTEXNetToAdjust.REPiTEXNet.setModel(Configuration.Model)))
                {
                    REPiTEXNetToAdjust.SetError();
                }
            }
            AdjustStep = ePressureAdjustStep.eSET_OUTPUTS;
        }

        /// <summary>
        /// Builds the valve word for the current point: positive setpoints open the positive valve
        /// and close the negative one, negative setpoints do the reverse, and zero closes both. For
        /// example, Outputs 0x0001 with setpoint 100000 and a nonzero ExhaustTime gives 0x0081. The
        /// timer restart starts the settling delay measured by SetOutputDelay.
        /// </summary>
        private void SetOutputs()
        {
            ushort output = 0;
            output = AdjustPoints[AdjustIdx].Outputs;
            double pressureSetpoint = AdjustPoints[AdjustIdx].PressureSetpoint;

            if (pressureSetpoint > 0)
            {
                output |= POSITIVE_VALVE;
                output &= (ushort)~NEGATIVE_VALVE;
            }
            if (pressureSetpoint < 0)
            {
                output &= (ushort)~POSITIVE_VALVE;
                output |= NEGATIVE_VALVE;
            }
            if (pressureSetpoint == 0.0)
            {
                output &= (ushort)~POSITIVE_VALVE;
                output &= (ushort)~NEGATIVE_VALVE;
            }
            // A point with no exhaust phase keeps the exhaust bit set for the whole point; a point
            // with an exhaust time keeps it clear until Exhaust sets it after the readings are
            // taken.
            if (AdjustPoints[AdjustIdx].ExhaustTime == 0)
            {
                output |= EXHAUST_VALVE;
            }
            else
            {
                output &= (ushort)~EXHAUST_VALVE;
            }
            DigitalOutput.Output = output;
            OutputTimer.Restart();
            AdjustStep = ePressureAdjustStep.eSET_OUTPUTS_DELAY;

        }

        /// <summary>
        /// Waits more than 1000 ms after the outputs were written before touching the regulator;
        /// until then each Poll returns without change.
        /// </summary>
        private void SetOutputDelay()
        {
            if (OutputTimer.ElapsedMilliseconds > 1000)
            {
                AdjustStep = ePressureAdjustStep.eSET_REGULATORS;
                // The regulator is zeroed only for a zero-setpoint point, and only once, on the
                // poll that ends the delay.
                if (AdjustPoints[AdjustIdx].PressureSetpoint == 0.0)
                {
                    PressureRegulator.Zero();
                }
            }
        }

        /// <summary>
        /// Commands the regulator for the current point, then arms every unit's sensors and the
        /// reference sensor with the point's stability thresholds. Statistics are reset so that
        /// stability in WaitStab is judged only from samples taken after the new setpoint.
        /// </summary>
        private void SetRegulators()
        {
            if (AdjustPoints[AdjustIdx].PressureSetpoint > 0)
            {
                PressureRegulator.Setpoint = (float)AdjustPoints[AdjustIdx].PressureSetpoint;
                PressureRegulator.Go();
            }
            else
            {
                PressureRegulator.Setpoint = 0;
                PressureRegulator.Stop();
            }
            // This second block decides the final regulator state: any nonzero setpoint, negative
            // included, ends with Setpoint assigned and Go called, and zero ends with Stop.
            if (AdjustPoints[AdjustIdx].PressureSetpoint != 0.0)
            {
                PressureRegulator.Setpoint = (float)AdjustPoints[AdjustIdx].PressureSetpoint;
                PressureRegulator.Go();
            }
            else
            {
                PressureRegulator.Setpoint = 0;
                PressureRegulator.Stop();
            }
            // Selects the sensors that are enabled for this point and also requested in
            // SensorIDToAdjust. For example, a point enabled for the local sensor only, with both
            // sensors requested, gives LocalSensorID alone.
            UInt32 SensorID = 0;
            if (AdjustPoints[AdjustIdx].LocalSensor && ((SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0))
                SensorID |= cREPiTEXNetConstants.LocalSensorID;
            if (AdjustPoints[AdjustIdx].RemoteSensor && ((SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0))
                SensorID |= cREPiTEXNetConstants.RemoteSensorID;
            // Both the local and remote sensors get the thresholds whatever the mask; only the
            // sensors in SensorID are marked pending, and only those are sampled in WaitStab.
            foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
            {
                REPiTEXNetToAdjust.REPiTEXNet.Sensor.SignalStatistics.DeltaToConsiderStable = AdjustPoints[AdjustIdx].DeltaToConsiderStable;
                REPiTEXNetToAdjust.REPiTEXNet.Sensor.SignalStatistics.RateToConsiderStable = AdjustPoints[AdjustIdx].RateToConsiderStable;
                REPiTEXNetToAdjust.REPiTEXNet.Sensor.SignalStatistics.TimeToConsiderStable = AdjustPoints[AdjustIdx].TimeToConsiderStable;

                REPiTEXNetToAdjust.REPiTEXNet.SensorRemote.SignalStatistics.DeltaToConsiderStable = AdjustPoints[AdjustIdx].DeltaToConsiderStable;
                REPiTEXNetToAdjust.REPiTEXNet.SensorRemote.SignalStatistics.RateToConsiderStable = AdjustPoints[AdjustIdx].RateToConsiderStable;
                REPiTEXNetToAdjust.REPiTEXNet.SensorRemote.SignalStatistics.TimeToConsiderStable = AdjustPoints[AdjustIdx].TimeToConsiderStable;

                REPiTEXNetToAdjust.SetSensorPending(SensorID);
                REPiTEXNetToAdjust.REPiTEXNet.Sensor.ResetStatistics();
                REPiTEXNetToAdjust.REPiTEXNet.SensorRemote.ResetStatistics();

            }
            ReferenceSensor.SignalStatistics.DeltaToConsiderStable = AdjustPoints[AdjustIdx].DeltaToConsiderStable;
            ReferenceSensor.SignalStatistics.RateToConsiderStable = AdjustPoints[AdjustIdx].RateToConsiderStable;
            ReferenceSensor.SignalStatistics.TimeToConsiderStable = AdjustPoints[AdjustIdx].TimeToConsiderStable;
            ReferenceSensor.ResetStatistics();
            PressureRegulator.PressureSensor.ResetStatistics();
            PressureRegulator.PressureSensor.ResetStatistics();
            AdjustStep = ePressureAdjustStep.eWAIT_STAB;
        }
        /// <summary>
        /// Called on every poll until done. For each unit it records one reading per pending sensor
        /// once the reference sensor is stable, the regulator's sensor is stable and at setpoint,
        /// and that unit sensor's raw value is stable. The recorded values are the setpoint, the
        /// regulator reading and the reference pressure. The step ends in error when every unit is
        /// in error, moves to exhaust once no unit has anything pending, and otherwise repeats on
        /// the next poll.
        /// </summary>
        private void WaitStab()
        {


            bool OK = false;
            bool waiting = true;
            foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
            {
                //Efetua adquisição dos dados
                if ((REPiTEXNetToAdjust.IsPending(cREPiTEXNetConstants.LocalSensorID)) && (ReferenceSensor.Stable) && (PressureRegulator.PressureSensor.Stable) && (PressureRegulator.ReachSetpoint)
                 && ((PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED) ||
                    ((PressureRegulator.PressureSensor.Stable) && (PressureRegulator.ReachSetpoint)))
                    && REPiTEXNetToAdjust.REPiTEXNet.Sensor.RawStable
                    )
                {
                    float Pressao = ReferenceSensor.Pressure;
                    float Leitura = PressureRegulator.PressureSensor.Pressure;
                    REPiTEXNetToAdjust.AdjustPressurePoint(
                          AdjustPoints[AdjustIdx].PressureSetpoint,
                          Leitura,
                          Pressao,
                          cREPiTEXNetConstants.LocalSensorID);
                }
                // Same test as the local sensor but gated on the remote sensor's raw stability; a
                // unit with both sensors pending may record them on different polls.
                if ((REPiTEXNetToAdjust.IsPending(cREPiTEXNetConstants.RemoteSensorID)) && (ReferenceSensor.Stable) && (PressureRegulator.PressureSensor.Stable) && (PressureRegulator.ReachSetpoint)
                    && ((PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED) ||
                    ((PressureRegulator.PressureSensor.Stable) && (PressureRegulator.ReachSetpoint)))
                    && REPiTEXNetToAdjust.REPiTEXNet.SensorRemote.RawStable
                    )
                {
                    float Pressao = ReferenceSensor.Pressure;
                    float Leitura = PressureRegulator.PressureSensor.Pressure;
                    REPiTEXNetToAdjust.AdjustPressurePoint(
                          AdjustPoints[AdjustIdx].PressureSetpoint,
                          Leitura,
                          Pressao,
                          cREPiTEXNetConstants.RemoteSensorID);
                }
                // OK becomes true if at least one unit is not in error, so one failed unit does
                // not stop the others.
                OK |= (REPiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eERROR);
                // Stays true only while IsPending reports nothing for the combined local and
                // remote mask on every unit.
                waiting &= !REPiTEXNetToAdjust.IsPending(cREPiTEXNetConstants.LocalSensorID |
                    cREPiTEXNetConstants.RemoteSensorID);
            }
            if (OK)
            {
                if (waiting)
                {
                    AdjustStep = ePressureAdjustStep.eEXHAUST;
                }
            }
            else
            {
                AdjustStep = ePressureAdjustStep.eERROR;
            }

        }
        /// <summary>
        /// With an exhaust time, sets the exhaust bit while keeping the pressure valves as in
        /// SetOutputs and starts timing the exhaust. Without one, it goes straight to NextStep,
        /// because SetOutputs already left the exhaust bit set for such points.
        /// </summary>
        private void Exhaust()
        {
            ushort output = 0;
            if (AdjustPoints[AdjustIdx].ExhaustTime > 0)
            {

                output = AdjustPoints[AdjustIdx].Outputs;
                double pressureSetpoint = (double)AdjustPoints[AdjustIdx].PressureSetpoint;
                if (pressureSetpoint > 0)
                {
                    output |= POSITIVE_VALVE;
                    output &= (ushort)~NEGATIVE_VALVE;
                }
                if (pressureSetpoint < 0)
                {
                    output &= (ushort)~POSITIVE_VALVE;
                    output |= NEGATIVE_VALVE;
                }
                if (pressureSetpoint == 0.0)
                {
                    output &= (ushort)~POSITIVE_VALVE;
                    output &= (ushort)~NEGATIVE_VALVE;
                }
                output |= EXHAUST_VALVE;
                DigitalOutput.Output = output;
                OutputTimer.Restart();
                AdjustStep = ePressureAdjustStep.eEXHAUST_DELAY;
            }
            else
            {
                AdjustStep = ePressureAdjustStep.eNEXT_STEP;
            }
        }
        /// <summary>
        /// Holds the exhaust for ExhaustTime plus 300 ms, with ExhaustTime read as milliseconds
        /// against the Stopwatch; for example, 200 gives at least 500 ms. It then clears the
        /// exhaust bit and keeps the pressure valves.
        /// </summary>
        private void ExhaustDelay()
        {
            if (OutputTimer.ElapsedMilliseconds >= AdjustPoints[AdjustIdx].ExhaustTime + 300)
            {
                ushort output = 0;

                output = AdjustPoints[AdjustIdx].Outputs;
                double pressureSetpoint = (double)AdjustPoints[AdjustIdx].PressureSetpoint;
                if (pressureSetpoint > 0)
                {
                    output |= POSITIVE_VALVE;
                    output &= (ushort)~NEGATIVE_VALVE;
                }
                if (pressureSetpoint < 0)
                {
                    output &= (ushort)~POSITIVE_VALVE;
                    output |= NEGATIVE_VALVE;
                }
                if (pressureSetpoint == 0.0)
                {
                    output &= (ushort)~POSITIVE_VALVE;
                    output &= (ushort)~NEGATIVE_VALVE;
                }
                output &= (ushort)~EXHAUST_VALVE;
                DigitalOutput.Output = output;
                AdjustStep = ePressureAdjustStep.eNEXT_STEP;
            }
        }

        /// <summary>
        /// Counts the finished point and scans forward for the next point that matches the same
        /// rules Start uses. Zero-setpoint points qualify in both the positive and the negative
        /// direction. Past the end of the list it finishes; otherwise it goes back to SetOutputs
        /// without repeating SetConfigurations.
        /// </summary>
        private void NextStep()
        {

            AdjustedPoints++;
            AdjustIdx++;
            bool seek = false;
            while ((!seek) && (AdjustIdx < AdjustPoints.Count))
            {
                cPressurePoint PressurePoint = AdjustPoints[AdjustIdx];
                bool LocalSensor = (SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0;
                bool RemoteSensor = (SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0;
                if (AdjustDirection == ePressureAdjustDirection.eBIDIRECTIONAL)
                {
                    // && binds tighter than ||, so this reads (LocalSensor && point.LocalSensor)
                    // || (RemoteSensor && point.RemoteSensor): the point must enable at least one
                    // requested sensor.
                    seek = (LocalSensor && (AdjustPoints[AdjustIdx].LocalSensor) ||
                        (RemoteSensor && (AdjustPoints[AdjustIdx].RemoteSensor)));
                }
                else if (AdjustDirection == ePressureAdjustDirection.ePOSITIVE && PressurePoint.PressureSetpoint >= 0)
                {
                    seek = (LocalSensor && (AdjustPoints[AdjustIdx].LocalSensor) ||
                        (RemoteSensor && (AdjustPoints[AdjustIdx].RemoteSensor)));
                }
                else if (AdjustDirection == ePressureAdjustDirection.eNEGATIVE && PressurePoint.PressureSetpoint <= 0)
                {
                    seek = (LocalSensor && (AdjustPoints[AdjustIdx].LocalSensor) ||
                        (RemoteSensor && (AdjustPoints[AdjustIdx].RemoteSensor)));
                }

                // The index moves only on a mismatch, so when the loop exits with seek true,
                // AdjustIdx stays on the matching point.
                if (!seek) AdjustIdx++;
            }
            if (AdjustIdx >= AdjustPoints.Count)
            {
                AdjustStep = ePressureAdjustStep.eFINISH;
            }
            else
            {
                AdjustStep = ePressureAdjustStep.eSET_OUTPUTS;
            }
        }

        /// <summary>
        /// Sends coefficients, saves each unit still free of error, clears the calibration and
        /// approval flags for the adjusted direction, then makes the outputs safe.
        /// </summary>
        private void Finish()
        {
            // Ends true if at least one unit is free of error, which decides between done and
            // error below.
            bool OK = false;
            // Runs before the flags are set from the status, so a unit whose fit or write fails
            // ends in error with its AdjustOK flag false.
            SendAdjusts();
            foreach (cREPiTEXNetToAdjust RepiTEXNetToAdjust in REPiTEXNetToAdjust)
            {
                if (RepiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eERROR)
                {
                    RepiTEXNetToAdjust.Save();
                }

                OK |= (RepiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eERROR);
                if ((AdjustDirection == ePressureAdjustDirection.ePOSITIVE) ||
                    (AdjustDirection == ePressureAdjustDirection.eBIDIRECTIONAL))
                {
                    RepiTEXNetToAdjust.REPiTEXNet.PositiveAdjustOK = !(RepiTEXNetToAdjust.AdjustStatus == ePressureAdjustStatus.eERROR);
                    RepiTEXNetToAdjust.REPiTEXNet.PositiveCalibrationOK = false;
                }
                if ((AdjustDirection == ePressureAdjustDirection.eNEGATIVE) ||
                    (AdjustDirection == ePressureAdjustDirection.eBIDIRECTIONAL))
                {
                    RepiTEXNetToAdjust.REPiTEXNet.NegativeAdjustOK = !(RepiTEXNetToAdjust.AdjustStatus == ePressureAdjustStatus.eERROR);
                    RepiTEXNetToAdjust.REPiTEXNet.NegativeCalibrationOK = false;
                }
                // Approval is cleared for every unit, including units in error, whatever the
                // direction.
                RepiTEXNetToAdjust.REPiTEXNet.Approved = false;
            }

            if (OK)
            {
                AdjustStep = ePressureAdjustStep.eDONE;
            }
            else
            {
                AdjustStep = ePressureAdjustStep.eERROR;
            }
            // Runs on both success and error, so the regulator is stopped and every output bit
            // cleared before listeners are notified.
            PressureRegulator.Setpoint = 0;
            PressureRegulator.Stop();
            PressureRegulator.Stop();
            DigitalOutput.Output = 0;
            if (OnFinish != null)
                OnFinish(this, null);

        }

        /// <summary>
        /// Computes coefficients for each selected sensor from its recorded points; a unit is sent
        /// only if every calculation succeeds and saved only if the write succeeds too, or else it
        /// is marked as error.
        /// </summary>
        public void SendAdjusts()
        {
            // Units already in error are skipped, so they are neither sent nor saved.
            foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
            {
                if (REPiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eERROR)
                {
                    bool ok = true;
                    if ((SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0)
                    {
                        // &= always evaluates its right side, so the remote calculation still runs
                        // after a failed local one, and either failure makes ok false.
                        ok &= REPiTEXNetToAdjust.CalcCoeficients(REPiTEXNetToAdjust.LocalSensorAdjustedPoints,
                             REPiTEXNetToAdjust.REPiTEXNet.LocalSensorProperties);
                        // After the calculation, the temperature coefficient is set from
                        // Configuration, so the value sent is the configured one.
                        REPiTEXNetToAdjust.REPiTEXNet.LocalSensorProperties.TemperatureCoef = Configuration.LocalSensorProperties.TemperatureCoef;
                    }
                    if ((SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0)
                    {
                        ok &= REPiTEXNetToAdjust.CalcCoeficients(REPiTEXNetToAdjust.RemoteSensorAdjustedPoints,
                            REPiTEXNetToAdjust.REPiTEXNet.RemoteSensorProperties);
                        REPiTEXNetToAdjust.REPiTEXNet.RemoteSensorProperties.TemperatureCoef = Configuration.RemoteSensorProperties.TemperatureCoef;
                    }
                    // Short-circuit: SendCoefs is not called when a calculation failed, and the
                    // unit is then marked as error.
                    if (ok && REPiTEXNetToAdjust.SendCoefs())
                    {
                        REPiTEXNetToAdjust.Save();
                    }
                    else
                        REPiTEXNetToAdjust.SetError();
                }
            }
        }

        /// <summary>
        /// Reports true in every step other than done, error and standby, including eFINISH before
        /// Finish has run.
        /// </summary>
        public bool IsRunning()
        {
            return (AdjustStep != ePressureAdjustStep.eDONE) &&
                (AdjustStep != ePressureAdjustStep.eERROR) &&
                (AdjustStep != ePressureAdjustStep.eSTAND_BY);

        }
        #endregion
        #region Managers
        /// <summary>
        /// Returns the index of the entry already wrapping this exact instance (reference
        /// equality), or appends a new wrapper and returns its index, so a unit is never listed
        /// twice.
        /// </summary>
        public int Add(cREPiTEXNet REPiTEXNet)
        {
            bool exists = false;
            int ret = 0;
            for (int i = 0; (i < REPiTEXNetToAdjust.Count) && !exists; i++)
            {
                if (REPiTEXNetToAdjust[i].REPiTEXNet == REPiTEXNet)
                {
                    exists = true;
                    ret = i;
                }
            }
            if (!exists)
            {
                REPiTEXNetToAdjust.Add(new cREPiTEXNetToAdjust(REPiTEXNet));
                ret = REPiTEXNetToAdjust.Count - 1;
            }
            return ret;
        }
        public void Clear()
        {
            REPiTEXNetToAdjust.Clear();
        }

        /// <summary>
        /// Must be called repeatedly to advance the run; each call executes at most one step. The
        /// delays are measured by the Stopwatch, so the polling rate only limits their resolution.
        /// In done, error or standby, no step runs.
        /// </summary>
        public void Poll()
        {
            if (AdjustStep != ePressureAdjustStep.eDONE &&
                AdjustStep != ePressureAdjustStep.eERROR &&
                AdjustStep != ePressureAdjustStep.eSTAND_BY)
            {
                // While a run is active, any unit still in progress that is not connected is
                // marked as error; WaitStab and Finish then exclude it.
                foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
                {
                    if ((REPiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eSTAND_BY) &&
                        (REPiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eDONE) &&
                        (REPiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eERROR) &&
                        (REPiTEXNetToAdjust.REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED))
                        REPiTEXNetToAdjust.SetError();
                }
            }



            switch (AdjustStep)
            {
                case ePressureAdjustStep.eSET_CONFIGURATIONS: SetConfigurations(); break;
                case ePressureAdjustStep.eSET_OUTPUTS: SetOutputs(); break;
                case ePressureAdjustStep.eSET_OUTPUTS_DELAY: SetOutputDelay(); break;
                case ePressureAdjustStep.eSET_REGULATORS: SetRegulators(); break;
                case ePressureAdjustStep.eWAIT_STAB: WaitStab(); break;
                case ePressureAdjustStep.eEXHAUST: Exhaust(); break;
                case ePressureAdjustStep.eEXHAUST_DELAY: ExhaustDelay(); break;
                case ePressureAdjustStep.eNEXT_STEP: NextStep(); break;
                case ePressureAdjustStep.eFINISH: Finish(); break;
                default: break;
            }

        }

        /// <summary>
        /// Records the direction and sensor mask, then finds the first matching point. For example,
        /// eNEGATIVE with the six default points can match only the zero-setpoint point. If no
        /// point matches, the units are not started and the run ends in error.
        /// </summary>
        public void Start(ePressureAdjustDirection AdjustDirection, UInt32 SensorIDToAdjust)
        {
            bool seek = false;
            this.AdjustDirection = AdjustDirection;
            this.AdjustIdx = 0;
            this.SensorIDToAdjust = SensorIDToAdjust;
            while  ((!seek) && (this.AdjustIdx < AdjustPoints.Count))
            {
                cPressurePoint PressurePoint = AdjustPoints[AdjustIdx];
                bool LocalSensor = (SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0;
                bool RemoteSensor = (SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0;
                if (AdjustDirection == ePressureAdjustDirection.eBIDIRECTIONAL)
                {
                    seek = (LocalSensor && (AdjustPoints[AdjustIdx].LocalSensor) ||
                        (RemoteSensor && (AdjustPoints[AdjustIdx].RemoteSensor)));
                }
                else if (AdjustDirection == ePressureAdjustDirection.ePOSITIVE && PressurePoint.PressureSetpoint >= 0)
                {
                    seek = (LocalSensor && (AdjustPoints[AdjustIdx].LocalSensor) ||
                        (RemoteSensor && (AdjustPoints[AdjustIdx].RemoteSensor)));
                }
                else if (AdjustDirection == ePressureAdjustDirection.eNEGATIVE && PressurePoint.PressureSetpoint <= 0)
                {
                    seek = (LocalSensor && (AdjustPoints[AdjustIdx].LocalSensor) ||
                        (RemoteSensor && (AdjustPoints[AdjustIdx].RemoteSensor)));
                }
                if (!seek) AdjustIdx++;
            }
            // seek is reused here to mean that at least one unit started without error.
            if(seek)
            { 
                seek = false;
                foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
                {
                    // Units with a null or empty serial number are marked as error instead of
                    // being started.
                    if ((REPiTEXNetToAdjust.REPiTEXNet.SerialNumber != "") && (REPiTEXNetToAdjust.REPiTEXNet.SerialNumber != null))
                    {

                        REPiTEXNetToAdjust.Start(AdjustDirection, SensorIDToAdjust);
                        seek |= (REPiTEXNetToAdjust.AdjustStatus != ePressureAdjustStatus.eERROR);
                    }
                    else
                        REPiTEXNetToAdjust.SetError();
                }
            }
            if (seek)
            {
                AdjustedPoints = 0;
                AdjustStep = ePressureAdjustStep.eSET_CONFIGURATIONS;
            }
            else
            {
                AdjustStep = ePressureAdjustStep.eERROR;
            }
        }

        /// <summary>
        /// Aborts an active run and returns it to standby; done, error and finish keep their step.
        /// The regulator stop and zeroed outputs run on every call, even from standby.
        /// </summary>
        public void Stop()
        {
            if (AdjustStep != ePressureAdjustStep.eDONE &&
                 AdjustStep != ePressureAdjustStep.eERROR &&
                 AdjustStep != ePressureAdjustStep.eFINISH)
            {
                foreach (cREPiTEXNetToAdjust REPiTEXNetToAdjust in REPiTEXNetToAdjust)
                {
                    REPiTEXNetToAdjust.Stop();
                }
                AdjustStep = ePressureAdjustStep.eSTAND_BY;
            }
            PressureRegulator.Setpoint = 0;
            PressureRegulator.Stop();
            PressureRegulator.Stop();
            DigitalOutput.Output = 0;

        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Points run in list order; AdjustIdx indexes this list. SetOutputs reads
        /// AdjustPoints[AdjustIdx] directly, so an empty list must not reach that step.
        /// </summary>
        public SafeBindingList<cPressurePoint> AdjustPoints;
        public SafeBindingList<cREPiTEXNetToAdjust> REPiTEXNetToAdjust;
        /// <summary>
        /// Dereferenced in SetRegulators and WaitStab without a null check, so it must be set
        /// before Start.
        /// </summary>
        public cPressureSensor ReferenceSensor;
        public cPressureRegulator PressureRegulator;
        /// <summary>
        /// Source of the model, ranges and temperature coefficients written by SetConfigurations
        /// and SendAdjusts.
        /// </summary>
        public cREPiTEXNetProperties Configuration;
        public ePressureAdjustStep AdjustStep { get; protected set; }

        public int AdjustIdx { get; protected set; }


        #endregion
        #region Public Properties
        public cDigitalIO DigitalOutput;

        #endregion
        #region private Atributes
        /// <summary>
        /// Shared by the output delay and the exhaust delay; each is timed from the last Restart.
        /// </summary>
        private Stopwatch OutputTimer;
        /// <summary>
        /// Reset by Start and incremented once per completed point in NextStep.
        /// </summary>
        private int AdjustedPoints;
        protected ePressureAdjustDirection AdjustDirection;
        protected UInt32 SensorIDToAdjust;
        #endregion

    }
    #endregion

}
