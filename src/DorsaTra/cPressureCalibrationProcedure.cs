/*
 * Runs a stepwise pressure calibration of a set of devices against a reference sensor, using a
 * pressure regulator and a digital output word that drives the supply and exhaust valves. Start
 * picks the first point in CalibrationPoints that fits the chosen direction and sensor mask, and
 * starts every device. Each Poll call then advances CalibrationStep by one state: set the valves,
 * wait 300 ms, set the regulator and stability thresholds, and wait until each device's selected
 * sensors have been read at a stable pressure. It then optionally vents and moves on to the next
 * fitting point or finishes. Finish saves each device not in error, sets its approval flags and
 * raises OnFinish. PressureRegulator, DigitalOutput and ReferenceSensor must be assigned before
 * Start or Stop, since they are used without null checks.
 */
using System;
using System.Linq;
using System.Diagnostics;

using LandaTra;

namespace DorsaTra
{
    public class cPressureCalibrationProcedure
    {
        #region Members

        /// <summary>
        /// Ordered list of points; the run visits them by index and skips those that do not fit the
        /// direction and sensor selection.
        /// </summary>
        public SafeBindingList<cCalibrationPressurePoint> CalibrationPoints;
        /// <summary>
        /// Devices taking part in the run; Add keeps one entry per device.
        /// </summary>
        public SafeBindingList<cREPiTEXNetToCalibrate> REPiTEXNetToCalibrate;
        public cPressureSensor ReferenceSensor;
        public cPressureRegulator PressureRegulator;
        public cREPiTEXNetProperties Configuration;
        public cDigitalIO DigitalOutput;

        /// <summary>
        /// Times the settle and exhaust delays; it is restarted each time the outputs are written.
        /// </summary>
        private Stopwatch OutputTimer;

        /// <summary>
        /// Single bits of the output word: 128 is bit 7, 64 is bit 6 and 32 is bit 5. SetOutputs,
        /// Exhaust and ExhaustDelay overwrite these three bits of each point's Outputs.
        /// </summary>
        private static UInt16 POSITIVE_VALVE = 128;
        private static UInt16 NEGATIVE_VALVE = 64;
        private static UInt16 EXHAUST_VALVE = 32;

        /// <summary>
        /// Counts the points completed in the current run; a successful Start resets it and
        /// NextStep increments it.
        /// </summary>
        private Int32 CalibrationedPoints;

        #endregion

        #region Properties

        /// <summary>
        /// Index into CalibrationPoints of the current point; it equals Count once the run has
        /// passed the last point.
        /// </summary>
        public Int32 CalibrationIdx { get; protected set; }
        public ePressureCalibrationStep CalibrationStep { get; protected set; }

        #endregion

        #region Attributes

        /// <summary>
        /// Direction passed to Start; besides selecting points, it decides which approval flag
        /// Finish writes.
        /// </summary>
        protected ePressureCalibrationDirection CalibrationDirection;
        /// <summary>
        /// Bit mask of cREPiTEXNetConstants.LocalSensorID and RemoteSensorID choosing which device
        /// sensors take part.
        /// </summary>
        protected UInt32 SensorIDToCalibrate;
        protected UInt32 CalibrationID;

        #endregion

        #region Events

        public delegate void OnFinishEvent(Object sender, PressureCalibrationEventArgs e);
        /// <summary>
        /// Raised at the end of Finish.
        /// </summary>
        public event OnFinishEvent OnFinish;

        #endregion

        #region Constructor

        public cPressureCalibrationProcedure()
        {
            // Idle until Start; Poll does nothing in eSTAND_BY.
            CalibrationStep = ePressureCalibrationStep.eSTAND_BY;

            CalibrationPoints = new SafeBindingList<cCalibrationPressurePoint>();
            REPiTEXNetToCalibrate = new SafeBindingList<cREPiTEXNetToCalibrate>();

            OutputTimer = new Stopwatch();

            OutputTimer.Start();

            CalibrationID = 0;

            // Default table of six points from 0 to 500000 in steps of 100000, each for the local
            // sensor only, with output byte 1 on the zero point and 0 on the others.
            CalibrationPoints.Add(new cCalibrationPressurePoint(0, true, false, (Byte)1, 200, 100, 100, 200,0.0025f));
            CalibrationPoints.Add(new cCalibrationPressurePoint(100000, true, false, (Byte)0, 200, 100, 100, 200,0.0025f));
            CalibrationPoints.Add(new cCalibrationPressurePoint(200000, true, false, (Byte)0, 200, 100, 100, 200,0.0025f));
            CalibrationPoints.Add(new cCalibrationPressurePoint(300000, true, false, (Byte)0, 200, 100, 100, 200,0.0025f));
            CalibrationPoints.Add(new cCalibrationPressurePoint(400000, true, false, (Byte)0, 200, 100, 100, 200,0.0025f));
            CalibrationPoints.Add(new cCalibrationPressurePoint(500000, true, false, (Byte)0, 200, 100, 100, 200,0.0025f));

            // Subscribed after the defaults are added; the handler only affects rows created
            // through AddNew, such as a grid's new-row line.
            CalibrationPoints.AddingNew += CalibrationPoints_AddingNew;
        }

        /// <summary>
        /// Gives a new row the reference sensor's current stability thresholds instead of the point
        /// defaults. If the reference sensor or its statistics are missing, the event is left
        /// unchanged.
        /// </summary>
        void CalibrationPoints_AddingNew(object sender, System.ComponentModel.AddingNewEventArgs e)
        {
            if (ReferenceSensor != null && ReferenceSensor.SignalStatistics != null)
            {
                if (e.NewObject == null)
                {
                    // Supplies the row object itself so the thresholds below can be set on it.
                    e.NewObject = new cCalibrationPressurePoint();
                }

                cPressurePoint point = e.NewObject as cCalibrationPressurePoint;

                if (point != null)
                {
                    point.DeltaToConsiderStable = ReferenceSensor.SignalStatistics.DeltaToConsiderStable;
                    point.RateToConsiderStable = ReferenceSensor.SignalStatistics.RateToConsiderStable;
                    point.TimeToConsiderStable = ReferenceSensor.SignalStatistics.TimeToConsiderStable;
                }

            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Adds a device once; a device already in the list, compared by reference, is ignored.
        /// </summary>
        public void Add(cREPiTEXNet REPiTEXNet)
        {
            Boolean bFound = false;

            for (Int32 i = 0; i < REPiTEXNetToCalibrate.Count && !bFound; i++)
            {
                if (REPiTEXNetToCalibrate[i].REPiTEXNet == REPiTEXNet)
                {
                    bFound = true;
                }
            }

            if (!bFound)
            {
                REPiTEXNetToCalibrate.Add(new cREPiTEXNetToCalibrate(REPiTEXNet));
            }
        }

        /// <summary>
        /// Only removes devices; the points and the current step are left unchanged.
        /// </summary>
        public void Clear()
        {
            REPiTEXNetToCalibrate.Clear();
        }

        /// <summary>
        /// Advances the run by one state per call and must be called repeatedly; in the done, error
        /// and standby states the switch does nothing.
        /// </summary>
        public void Poll()
        {
            // While a run is active, any device still mid-calibration whose connection is not
            // eCONNECTED is put in error; devices that are waiting, finished, failed or in error
            // keep their status.
            if (CalibrationStep != ePressureCalibrationStep.eDONE_FAIL &&
                CalibrationStep != ePressureCalibrationStep.eDONE_SUCCESS &&
                CalibrationStep != ePressureCalibrationStep.eERROR &&
                CalibrationStep != ePressureCalibrationStep.eSTAND_BY)
            {
                foreach (cREPiTEXNetToCalibrate RTC in REPiTEXNetToCalibrate)
                {
                    if (RTC.CalibrationStatus != ePressureCalibrationStatus.eSTAND_BY &&
                        RTC.CalibrationStatus != ePressureCalibrationStatus.eDONE_FAIL &&
                        RTC.CalibrationStatus != ePressureCalibrationStatus.eDONE_SUCCESS &&
                        RTC.CalibrationStatus != ePressureCalibrationStatus.eERROR &&
                        RTC.REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
                    {
                        RTC.SetError();
                    }
                }
            }

            switch (CalibrationStep)
            {
                case ePressureCalibrationStep.eSET_OUTPUTS:
                    SetOutputs();
                    break;

                case ePressureCalibrationStep.eSET_OUTPUTS_DELAY:
                    SetOutputDelay();
                    break;

                case ePressureCalibrationStep.eSET_REGULATORS:
                    SetRegulators();
                    break;

                case ePressureCalibrationStep.eWAIT_STAB:
                    WaitStab();
                    break;

                case ePressureCalibrationStep.eEXHAUST:
                    Exhaust();
                    break;

                case ePressureCalibrationStep.eEXHAUST_DELAY:
                    ExhaustDelay();
                    break;

                case ePressureCalibrationStep.eNEXT_STEP:
                    NextStep();
                    break;

                case ePressureCalibrationStep.eFINISH:
                    Finish();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Selects the first point usable for the direction and sensor mask. A point fits when it
        /// enables a selected sensor; positive runs also need a setpoint of 0 or more and negative
        /// runs 0 or less, so the zero point serves both. Example: with only the local bit set, a
        /// positive run on the default table starts at index 0.
        /// </summary>
        public void Start(ePressureCalibrationDirection CalibrationDirection, UInt32 SensorIDToCalibrate)
        {
            Boolean bOk = false;

            this.CalibrationDirection = CalibrationDirection;
            this.SensorIDToCalibrate = SensorIDToCalibrate;

            CalibrationIdx = 0;

            while (!bOk && CalibrationIdx < CalibrationPoints.Count)
            {
                cPressurePoint P = CalibrationPoints[CalibrationIdx];

                Boolean B_LocalSensor = ((SensorIDToCalibrate & cREPiTEXNetConstants.LocalSensorID) != 0);
                Boolean B_RemoteSensor = ((SensorIDToCalibrate & cREPiTEXNetConstants.RemoteSensorID) != 0);

                if (CalibrationDirection == ePressureCalibrationDirection.eBIDIRECTIONAL)
                {
                    bOk = ((B_LocalSensor && CalibrationPoints[CalibrationIdx].LocalSensor) || (B_RemoteSensor && CalibrationPoints[CalibrationIdx].RemoteSensor)) ? true : false;
                }
                else if (CalibrationDirection == ePressureCalibrationDirection.ePOSITIVE && P.PressureSetpoint >= 0)
                {
                    bOk = ((B_LocalSensor && CalibrationPoints[CalibrationIdx].LocalSensor) || (B_RemoteSensor && CalibrationPoints[CalibrationIdx].RemoteSensor)) ? true : false;
                }
                else if (CalibrationDirection == ePressureCalibrationDirection.eNEGATIVE && P.PressureSetpoint <= 0)
                {
                    bOk = ((B_LocalSensor && CalibrationPoints[CalibrationIdx].LocalSensor) || (B_RemoteSensor && CalibrationPoints[CalibrationIdx].RemoteSensor)) ? true : false;
                }

                if (!bOk)
                {
                    CalibrationIdx++;
                }
            }

            // Starts only devices with a serial number and puts the others in error; the run goes
            // on if at least one device started without error.
            if (bOk)
            {
                bOk = false;
               
                foreach (cREPiTEXNetToCalibrate RTC in REPiTEXNetToCalibrate)
                {
                    if (RTC.REPiTEXNet.SerialNumber != "" && RTC.REPiTEXNet.SerialNumber != null)
                    {
                        RTC.Start(CalibrationDirection, SensorIDToCalibrate);

                        bOk |= (RTC.CalibrationStatus != ePressureCalibrationStatus.eERROR);
                    }
                    else
                    {
                        RTC.SetError();
                    }
                }
            }

            // Ends in eERROR when no point fits or no device started, which includes an empty
            // device list.
            if (bOk) // success
            {
                CalibrationedPoints = 0;

                CalibrationStep = ePressureCalibrationStep.eSET_OUTPUTS;
            }
            else // sad story
            {
                CalibrationStep = ePressureCalibrationStep.eERROR;
            }
        }

        /// <summary>
        /// Unless the run is done, failed, in error or in eFINISH, every device is stopped and the
        /// step returns to eSTAND_BY. The regulator and outputs are shut down in every case, so
        /// both must be assigned even when idle.
        /// </summary>
        public void Stop()
        {
            if (CalibrationStep != ePressureCalibrationStep.eDONE_FAIL &&
                CalibrationStep != ePressureCalibrationStep.eDONE_SUCCESS &&
                CalibrationStep != ePressureCalibrationStep.eERROR &&
                CalibrationStep != ePressureCalibrationStep.eFINISH)
            {
                foreach (cREPiTEXNetToCalibrate RTC in REPiTEXNetToCalibrate)
                {
                    RTC.Stop();
                }

                CalibrationStep = ePressureCalibrationStep.eSTAND_BY;
            }

            PressureRegulator.Setpoint = 0;
            PressureRegulator.Stop();
            PressureRegulator.Stop();
            DigitalOutput.Output = 0;
        }

        /// <summary>
        /// Builds the valve word from the point's own Outputs: the positive valve bit for a
        /// setpoint above 0, the negative one below 0, and neither at 0. When ExhaustTime is 0 the
        /// exhaust bit is set and stays open through the measurement; otherwise it is cleared.
        /// Example: Outputs 1, setpoint 100000 and ExhaustTime 200 give 1 | 128 = 129.
        /// </summary>
        private void SetOutputs()
        {
            UInt16 Outputs = 0;

            Outputs = CalibrationPoints[CalibrationIdx].Outputs;

            Single fPressureSetpoint = (Single)CalibrationPoints[CalibrationIdx].PressureSetpoint;

            if (fPressureSetpoint > 0)
            {
                Outputs |= POSITIVE_VALVE;
                Outputs &= (UInt16)~NEGATIVE_VALVE;
            }

            if (fPressureSetpoint < 0)
            {
                Outputs &= (UInt16)~POSITIVE_VALVE;
                Outputs |= NEGATIVE_VALVE;
            }

            if (fPressureSetpoint == 0)
            {
                Outputs &= (UInt16)~POSITIVE_VALVE;
                Outputs &= (UInt16)~NEGATIVE_VALVE;
            }

            if (CalibrationPoints[CalibrationIdx].ExhaustTime == 0)
            {
                Outputs |= EXHAUST_VALVE;
            }
            else
            {
                Outputs &= (UInt16)~EXHAUST_VALVE;
            }

            DigitalOutput.Output = Outputs;

            // Starts the 300 ms settle time checked by SetOutputDelay.
            OutputTimer.Restart();

            CalibrationStep = ePressureCalibrationStep.eSET_OUTPUTS_DELAY;
        }

        /// <summary>
        /// Waits more than 300 ms after the outputs change before touching the regulator. At a zero
        /// setpoint the regulator is zeroed here, after both supply bits were cleared.
        /// </summary>
        private void SetOutputDelay()
        {
            if (OutputTimer.ElapsedMilliseconds > 300)
            {
                CalibrationStep = ePressureCalibrationStep.eSET_REGULATORS;

                if (CalibrationPoints[CalibrationIdx].PressureSetpoint == 0)
                {
                    PressureRegulator.Zero();
                }
            }
        }

        /// <summary>
        /// Commands the regulator, then loads the point's stability thresholds into every device
        /// sensor and the reference sensor and resets their statistics, so stability at this point
        /// is judged only from later samples.
        /// </summary>
        private void SetRegulators()
        {
            if (CalibrationPoints[CalibrationIdx].PressureSetpoint > 0)
            {
                PressureRegulator.Setpoint = CalibrationPoints[CalibrationIdx].PressureSetpoint;
                PressureRegulator.Go();
            }
            else
            {
                PressureRegulator.Setpoint = 0;
                PressureRegulator.Stop();
            }

            // After both blocks, a nonzero setpoint leaves the regulator running at that value,
            // and zero leaves it stopped at 0.
            if (CalibrationPoints[CalibrationIdx].PressureSetpoint != 0) // positivo ou negativo, mas não 0
            {
                PressureRegulator.Setpoint = CalibrationPoints[CalibrationIdx].PressureSetpoint;
                PressureRegulator.Go();
            }
            else // is zero
            {
                PressureRegulator.Setpoint = 0;
                PressureRegulator.Stop();
            }

            foreach (cREPiTEXNetToCalibrate RTC in REPiTEXNetToCalibrate)
            {
                RTC.REPiTEXNet.Sensor.SignalStatistics.DeltaToConsiderStable = CalibrationPoints[CalibrationIdx].DeltaToConsiderStable;
                RTC.REPiTEXNet.Sensor.SignalStatistics.RateToConsiderStable = CalibrationPoints[CalibrationIdx].RateToConsiderStable;
                RTC.REPiTEXNet.Sensor.SignalStatistics.TimeToConsiderStable = CalibrationPoints[CalibrationIdx].TimeToConsiderStable;
                RTC.REPiTEXNet.SensorRemote.SignalStatistics.DeltaToConsiderStable = CalibrationPoints[CalibrationIdx].DeltaToConsiderStable;
                RTC.REPiTEXNet.SensorRemote.SignalStatistics.RateToConsiderStable = CalibrationPoints[CalibrationIdx].RateToConsiderStable;
                RTC.REPiTEXNet.SensorRemote.SignalStatistics.TimeToConsiderStable = CalibrationPoints[CalibrationIdx].TimeToConsiderStable;

                // Marks the selected sensors the point enables as still waiting for a reading at
                // this point. WaitStab leaves this step only when none is pending.
                RTC.SetSensorPending(SensorIDToCalibrate &
                    ((CalibrationPoints[CalibrationIdx].LocalSensor ? cREPiTEXNetConstants.LocalSensorID : 0) | (CalibrationPoints[CalibrationIdx].RemoteSensor ? cREPiTEXNetConstants.RemoteSensorID : 0)));

                RTC.REPiTEXNet.Sensor.ResetStatistics();
                RTC.REPiTEXNet.SensorRemote.ResetStatistics();
            }

            ReferenceSensor.SignalStatistics.DeltaToConsiderStable = CalibrationPoints[CalibrationIdx].DeltaToConsiderStable;
            ReferenceSensor.SignalStatistics.RateToConsiderStable = CalibrationPoints[CalibrationIdx].RateToConsiderStable;
            ReferenceSensor.SignalStatistics.TimeToConsiderStable = CalibrationPoints[CalibrationIdx].TimeToConsiderStable;
            ReferenceSensor.ResetStatistics();

            // The regulator's own sensor keeps its thresholds; only its statistics restart.
            PressureRegulator.PressureSensor.ResetStatistics();

            CalibrationStep = ePressureCalibrationStep.eWAIT_STAB;
        }

        /// <summary>
        /// For each device, a selected sensor that is still pending is read once the reference
        /// sensor, the regulator's sensor and that device sensor are stable and the regulator
        /// reports reaching its setpoint. The regulator and reference pressures and the point's
        /// tolerance go to CalibratePressurePoint. The step moves to eEXHAUST when no device is
        /// pending for the selection mask and at least one device is not in error. If every device
        /// is in error, or the list is empty, it goes to eERROR; otherwise it retries on the next
        /// Poll.
        /// </summary>
        private void WaitStab()
        {
            Boolean bOk = false;
            Boolean bPendingAll = true;

            foreach (cREPiTEXNetToCalibrate RTC in REPiTEXNetToCalibrate)
            {
                if //sensores estão estáveis
                    ((ReferenceSensor.Stable && PressureRegulator.PressureSensor.Stable && PressureRegulator.ReachSetpoint) &&
                    (PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED || (PressureRegulator.PressureSensor.Stable && PressureRegulator.ReachSetpoint)) &&
                    (RTC.IsPending(cREPiTEXNetConstants.LocalSensorID) && RTC.REPiTEXNet.Sensor.Stable))
                {
                    // Both pressures are sampled on the same Poll in which the stability check
                    // passed.
                    Single ReferencePressure = ReferenceSensor.Pressure;
                    Single RegulatorPressure = PressureRegulator.PressureSensor.Pressure;

                    RTC.CalibratePressurePoint
                        (CalibrationPoints[CalibrationIdx].PressureSetpoint,
                        RegulatorPressure,
                        ReferencePressure,
                        ReferenceSensor.Unit,
                        CalibrationPoints[CalibrationIdx].ErrorTolerance,
                        cREPiTEXNetConstants.LocalSensorID);
                }

                if //sensores estão estáveis
                    ((ReferenceSensor.Stable && PressureRegulator.PressureSensor.Stable && PressureRegulator.ReachSetpoint) &&
                    (PressureRegulator.ConnectionStatus == eConnectionStatus.eDISCONNECTED || (PressureRegulator.PressureSensor.Stable && PressureRegulator.ReachSetpoint)) &&
                    (RTC.IsPending(cREPiTEXNetConstants.RemoteSensorID) && RTC.REPiTEXNet.SensorRemote.Stable))
                {
                    Single ReferencePressure = ReferenceSensor.Pressure;
                    Single RegulatorPressure = PressureRegulator.PressureSensor.Pressure;

                    RTC.CalibratePressurePoint
                        (CalibrationPoints[CalibrationIdx].PressureSetpoint,
                        RegulatorPressure,
                        ReferencePressure,
                        ReferenceSensor.Unit,
                        CalibrationPoints[CalibrationIdx].ErrorTolerance,
                        cREPiTEXNetConstants.RemoteSensorID);
                }

                bOk |= (RTC.CalibrationStatus != ePressureCalibrationStatus.eERROR);
                bPendingAll &= !RTC.IsPending(SensorIDToCalibrate);
            }

            if (bOk)
            {
                if (bPendingAll)
                {
                    CalibrationStep = ePressureCalibrationStep.eEXHAUST;
                }
            }
            else
            {
                CalibrationStep = ePressureCalibrationStep.eERROR;
            }
        }

        /// <summary>
        /// With a positive ExhaustTime, keeps the supply bits for the point's sign and opens the
        /// exhaust bit; with 0 or less, venting is skipped. For ExhaustTime 0, SetOutputs had
        /// already left the exhaust bit set.
        /// </summary>
        private void Exhaust()
        {
            // trenar as valvulas antes do exaust
            if(CalibrationPoints[CalibrationIdx].ExhaustTime > 0)
            {
                UInt16 Outputs = 0;

                Outputs = CalibrationPoints[CalibrationIdx].Outputs;

                Single fPressureSetpoint = (Single)CalibrationPoints[CalibrationIdx].PressureSetpoint;

                if (fPressureSetpoint > 0)
                {
                    Outputs |= POSITIVE_VALVE;
                    Outputs &= (UInt16)~NEGATIVE_VALVE;
                }

                if (fPressureSetpoint < 0)
                {
                    Outputs &= (UInt16)~POSITIVE_VALVE;
                    Outputs |= NEGATIVE_VALVE;
                }

                if (fPressureSetpoint == 0)
                {
                    Outputs &= (UInt16)~POSITIVE_VALVE;
                    Outputs &= (UInt16)~NEGATIVE_VALVE;
                }


                Outputs |= EXHAUST_VALVE;

                DigitalOutput.Output = Outputs;

                OutputTimer.Restart();

                CalibrationStep = ePressureCalibrationStep.eEXHAUST_DELAY;
            }
            else
            {
                CalibrationStep = ePressureCalibrationStep.eNEXT_STEP;
            }
        }

        /// <summary>
        /// Waits ExhaustTime plus 300 ms from the start of venting, e.g. 500 ms for ExhaustTime
        /// 200, then rewrites the same word with the exhaust bit cleared.
        /// </summary>
        private void ExhaustDelay()
        {
            if (OutputTimer.ElapsedMilliseconds >=
                CalibrationPoints[CalibrationIdx].ExhaustTime +
                300)
            {
                UInt16 Outputs = 0;

                Outputs = CalibrationPoints[CalibrationIdx].Outputs;

                Single fPressureSetpoint = (Single)CalibrationPoints[CalibrationIdx].PressureSetpoint;

                if (fPressureSetpoint > 0)
                {
                    Outputs |= POSITIVE_VALVE;
                    Outputs &= (UInt16)~NEGATIVE_VALVE;
                }

                if (fPressureSetpoint < 0)
                {
                    Outputs &= (UInt16)~POSITIVE_VALVE;
                    Outputs |= NEGATIVE_VALVE;
                }

                if (fPressureSetpoint == 0)
                {
                    Outputs &= (UInt16)~POSITIVE_VALVE;
                    Outputs &= (UInt16)~NEGATIVE_VALVE;
                }

                Outputs &= (UInt16)~EXHAUST_VALVE;

                DigitalOutput.Output = Outputs;

                CalibrationStep = ePressureCalibrationStep.eNEXT_STEP;
            }
        }

        /// <summary>
        /// Counts the finished point and scans forward using the same fit rule as Start. When
        /// nothing is left, CalibrationIdx equals Count and the run goes to eFINISH, which does not
        /// read the index.
        /// </summary>
        private void NextStep()
        {
            CalibrationedPoints++;
            CalibrationIdx++;

            Boolean bOk = false;

            while (!bOk && CalibrationIdx < CalibrationPoints.Count)
            {
                cPressurePoint P = CalibrationPoints[CalibrationIdx];

                Boolean B_LocalSensor = ((SensorIDToCalibrate & cREPiTEXNetConstants.LocalSensorID) != 0);
                Boolean B_RemoteSensor = ((SensorIDToCalibrate & cREPiTEXNetConstants.RemoteSensorID) != 0);

                if (CalibrationDirection == ePressureCalibrationDirection.eBIDIRECTIONAL)
                {
                    bOk = ((B_LocalSensor && CalibrationPoints[CalibrationIdx].LocalSensor) || (B_RemoteSensor && CalibrationPoints[CalibrationIdx].RemoteSensor)) ? true : false;
                }
                else if (CalibrationDirection == ePressureCalibrationDirection.ePOSITIVE && P.PressureSetpoint >= 0)
                {
                    bOk = ((B_LocalSensor && CalibrationPoints[CalibrationIdx].LocalSensor) || (B_RemoteSensor && CalibrationPoints[CalibrationIdx].RemoteSensor)) ? true : false;
                }
                else if (CalibrationDirection == ePressureCalibrationDirection.eNEGATIVE && P.PressureSetpoint <= 0)
                {
                    bOk = ((B_LocalSensor && CalibrationPoints[CalibrationIdx].LocalSensor) || (B_RemoteSensor && CalibrationPoints[CalibrationIdx].RemoteSensor)) ? true : false;
                }

                if (!bOk)
                {
                    CalibrationIdx++;
                }
            }

            if (CalibrationIdx >= CalibrationPoints.Count)
            {
                CalibrationStep = ePressureCalibrationStep.eFINISH;
            }
            else
            {
                CalibrationStep = ePressureCalibrationStep.eSET_OUTPUTS;
            }
        }

        /// <summary>
        /// Saves each device not in error, then derives the overall result. The step is eERROR if
        /// every device is in error or the list is empty, eDONE_SUCCESS if each remaining device
        /// reports eDONE_SUCCESS after saving, and eDONE_FAIL otherwise. The regulator is stopped
        /// and the outputs cleared before OnFinish is raised.
        /// </summary>
        private void Finish()
        {
            Boolean bOk = false;
            Boolean bFinishSuccessAll = true;

            foreach (cREPiTEXNetToCalibrate RTC in REPiTEXNetToCalibrate)
            {
                if (RTC.CalibrationStatus != ePressureCalibrationStatus.eERROR)
                {
                    RTC.Save();
                }

                bOk |= (RTC.CalibrationStatus != ePressureCalibrationStatus.eERROR);

                if (RTC.CalibrationStatus != ePressureCalibrationStatus.eERROR)
                {
                    bFinishSuccessAll &= (RTC.CalibrationStatus == ePressureCalibrationStatus.eDONE_SUCCESS);
                }

                // Only the flag for the calibrated direction is overwritten, so a flag from an
                // earlier run in the other direction is kept; a device in error gets false.
                if (this.CalibrationDirection == ePressureCalibrationDirection.ePOSITIVE || this.CalibrationDirection == ePressureCalibrationDirection.eBIDIRECTIONAL)
                {
                    RTC.REPiTEXNet.PositiveCalibrationOK = (RTC.CalibrationStatus == ePressureCalibrationStatus.eDONE_SUCCESS);
                }

                if (this.CalibrationDirection == ePressureCalibrationDirection.eNEGATIVE || this.CalibrationDirection == ePressureCalibrationDirection.eBIDIRECTIONAL)
                {
                    RTC.REPiTEXNet.NegativeCalibrationOK = (RTC.CalibrationStatus == ePressureCalibrationStatus.eDONE_SUCCESS);
                }

                cREPiTEXNetModel model = new cREPiTEXNetModel();
                model.setModel(RTC.REPiTEXNet.Model);

                // Approval needs both directions for models with negative regulation and only the
                // positive one otherwise. Example: after a positive-only run on such a model, the
                // device is approved only if NegativeCalibrationOK is already true from an earlier
                // run.
                if (model.hasNegativeRegulation())
                {
                    RTC.REPiTEXNet.Approved = (RTC.REPiTEXNet.PositiveCalibrationOK && RTC.REPiTEXNet.NegativeCalibrationOK);
                }
                else
                {
                    RTC.REPiTEXNet.Approved = (RTC.REPiTEXNet.PositiveCalibrationOK);
                }
            }

            if (bOk)
            {
                if (bFinishSuccessAll)
                {
                    CalibrationStep = ePressureCalibrationStep.eDONE_SUCCESS;
                }
                else
                {
                    CalibrationStep = ePressureCalibrationStep.eDONE_FAIL;
                }
            }
            else
            {
                CalibrationStep = ePressureCalibrationStep.eERROR;
            }

            PressureRegulator.Setpoint = 0;
            PressureRegulator.Stop();
            PressureRegulator.Stop();
            DigitalOutput.Output = 0;

            if (OnFinish != null)
            {
                // Passes null rather than a PressureCalibrationEventArgs, so handlers must not
                // read e.
                OnFinish(this, null);
            }
        }

        /// <summary>
        /// eFINISH and every intermediate step count as running; done, failed, error and standby do
        /// not.
        /// </summary>
        public Boolean IsRunning()
        {
            return CalibrationStep != ePressureCalibrationStep.eDONE_FAIL &&
                CalibrationStep != ePressureCalibrationStep.eDONE_SUCCESS &&
                CalibrationStep != ePressureCalibrationStep.eERROR &&
                CalibrationStep != ePressureCalibrationStep.eSTAND_BY;
        }

        #endregion
    }

    /// <summary>
    /// Carries no data of its own.
    /// </summary>
    public class PressureCalibrationEventArgs : EventArgs
    {
        public PressureCalibrationEventArgs()
            : base()
        {
        }
    }
}
