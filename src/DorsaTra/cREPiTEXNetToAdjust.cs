/*
 * Drives a step-by-step adjustment of a device's local and remote pressure sensors and fits a
 * piecewise quadratic curve from raw counts to pressure. Start trims old points for the chosen
 * direction. Each step then arms sensors with SetSensorPending, and AdjustPressurePoint records
 * one point per pending sensor and clears its bit until the mask empties and the status becomes
 * eREADY_FOR_NEXT_STEP. CalcCoeficients writes curve parts into the sensor properties, and
 * SendCoefs pushes them to the device. A call that finds the device disconnected sets eERROR.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LandaTra;

namespace DorsaTra
{
    public class cREPiTEXNetToAdjust : INotifyPropertyChanged
    {
        #region Variáveis

        /// <summary>
        /// Start records the direction here even when it then fails on a missing connection.
        /// </summary>
        private ePressureAdjustDirection AdjustDirection;
        private cREPiTEXNet _REPiTEXNet;
        private ePressureAdjustStatus _AdjustStatus;
        private SafeBindingList<cPressureAdjustedPoint> _LocalSensorAdjustedPoints;
        private SafeBindingList<cPressureAdjustedPoint> _RemoteSensorAdjustedPoints;
        /// <summary>
        /// Step number stamped on each point; all sensors recorded in one step share it, and it
        /// advances only after the pending mask empties.
        /// </summary>
        private int _AdjIdx;
        /// <summary>
        /// Bit mask of sensors still awaiting a reading in the current step, built from
        /// cREPiTEXNetConstants.LocalSensorID and RemoteSensorID.
        /// </summary>
        private UInt32 _AdjPending;
        /// <summary>
        /// Like the direction, this is stored by Start before the connection check.
        /// </summary>
        private UInt32 SensorIDToAdjust;

        #endregion

        #region Construtor

        public cREPiTEXNetToAdjust(cREPiTEXNet REPiTEXNet)
        {
            _REPiTEXNet = REPiTEXNet;
            _LocalSensorAdjustedPoints = new SafeBindingList<cPressureAdjustedPoint>();
            _RemoteSensorAdjustedPoints = new SafeBindingList<cPressureAdjustedPoint>();
            _AdjIdx = 0;
            _AdjPending = 0;
            // Going through the property means the initial status raises PropertyChanged if it
            // differs from the enum's default.
            AdjustStatus = ePressureAdjustStatus.eSTAND_BY;
        }

        /// <summary>
        /// Drops any pending sensors and returns to standby without touching recorded points, so a
        /// later Start decides what to keep.
        /// </summary>
        public void Stop()
        {
            _AdjPending = 0;
            AdjustStatus = ePressureAdjustStatus.eSTAND_BY;
        }
        
        /// <summary>
        /// Clears the pending mask as well, so IsPending reports nothing once an error is set.
        /// </summary>
        public void SetError()
        {
            _AdjPending = 0;
            AdjustStatus = ePressureAdjustStatus.eERROR;
        }

        #endregion

        #region Propriedades

        [DisplayName("REPiTEXNet")]
        public cREPiTEXNet REPiTEXNet
        {
            get { return _REPiTEXNet; }
            // Unlike the other setters, this one notifies on every assignment, even of the same
            // instance.
            set
            {
                _REPiTEXNet = value;
                NotifyPropertyChanged("REPiTEXNet");
            }
        }

        [DisplayName("Status")]
        public ePressureAdjustStatus AdjustStatus
        {
            get { return _AdjustStatus; }
            // The status changes only through this class's own methods.
            private set
            {
                if (value != _AdjustStatus)
                {
                    _AdjustStatus = value;
                    NotifyPropertyChanged("AdjustStatus");
                }
            }
        }
        
        /// <summary>
        /// Start edits these lists in place, so a control bound to the list object keeps receiving
        /// its change events.
        /// </summary>
        public SafeBindingList<cPressureAdjustedPoint> LocalSensorAdjustedPoints{
            get { return _LocalSensorAdjustedPoints; }
            private set
            {
                if (value != _LocalSensorAdjustedPoints)
                {
                    _LocalSensorAdjustedPoints = value;
                    NotifyPropertyChanged("LocalSensorAdjustedPoints");
                }
            }
        }

        public SafeBindingList<cPressureAdjustedPoint> RemoteSensorAdjustedPoints
        {
            get { return _RemoteSensorAdjustedPoints; }
            private set
            {
                if (value != _RemoteSensorAdjustedPoints)
                {
                    _RemoteSensorAdjustedPoints = value;
                    NotifyPropertyChanged("RemoteSensorAdjustedPoints");
                }
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Método para início de novo ajuste.
        /// </summary>
        /// <param name="AdjustDirection">Direção do ajuste.</param>
        /// <param name="SensorIDToAdjust">Id dos sensores a serem ajustados.</param>
        public void Start(ePressureAdjustDirection AdjustDirection, UInt32 SensorIDToAdjust)
        {
            this.AdjustDirection = AdjustDirection;
            this.SensorIDToAdjust = SensorIDToAdjust;

            // A missing or disconnected device ends the call in eERROR before any points are
            // removed.
            if ((_REPiTEXNet == null) || (_REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED))
            {
                SetError();
                return;
            }

            // Bidirectional runs discard all earlier points of each selected sensor; unselected
            // sensors keep theirs.
            if (AdjustDirection == ePressureAdjustDirection.eBIDIRECTIONAL)
            {
                if ((SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    LocalSensorAdjustedPoints.Clear();
                }

                if ((SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    RemoteSensorAdjustedPoints.Clear();
                }
            }
            else if (AdjustDirection == ePressureAdjustDirection.ePOSITIVE)
            {
                // A positive run keeps only the old negative-setpoint points, so zero and positive
                // points are measured again; old setpoints -10, 0 and 10 leave just -10.
                if ((SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    // The snapshot lets the loop read the old points while the live list is
                    // cleared and refilled.
                    List<cPressureAdjustedPoint> Del = LocalSensorAdjustedPoints.ToList();

                    LocalSensorAdjustedPoints.Clear();

                    foreach (cPressureAdjustedPoint V in Del)
                    {
                        if (V.PressureSetpoint < 0)
                        {
                            LocalSensorAdjustedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }

                if ((SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    List<cPressureAdjustedPoint> Del = RemoteSensorAdjustedPoints.ToList();

                    RemoteSensorAdjustedPoints.Clear();

                    foreach (cPressureAdjustedPoint V in Del)
                    {
                        if (V.PressureSetpoint < 0)
                        {
                            RemoteSensorAdjustedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }

            }
            else if (AdjustDirection == ePressureAdjustDirection.eNEGATIVE)
            {
                // A negative run keeps old points with setpoint zero or above, so only negative
                // points are retaken; with -10, 0 and 10 it keeps 0 and 10.
                if ((SensorIDToAdjust & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    List<cPressureAdjustedPoint> Del = LocalSensorAdjustedPoints.ToList();
                    LocalSensorAdjustedPoints.Clear();

                    foreach (cPressureAdjustedPoint V in Del)
                    {
                        if (V.PressureSetpoint >= 0)
                        {
                            LocalSensorAdjustedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }

                if ((SensorIDToAdjust & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    List<cPressureAdjustedPoint> Del = RemoteSensorAdjustedPoints.ToList();
                    RemoteSensorAdjustedPoints.Clear();

                    foreach (cPressureAdjustedPoint V in Del)
                    {
                        if (V.PressureSetpoint >= 0)
                        {
                            RemoteSensorAdjustedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }
            }

            // Every Start that passes the connection check resets the step index and mask and
            // returns to standby, even after an earlier error; the first step must then call
            // SetSensorPending.
            _AdjIdx = 0;
            _AdjPending = 0;
            AdjustStatus = ePressureAdjustStatus.eSTAND_BY;
        }

        /// <summary>
        /// Método para ajuste do ponto selecionado.
        /// </summary>
        /// <param name="PressureSetpoint">Valor de setpoint de pressão do regulador.</param>
        /// <param name="RegulatorPressure">Valor de pressão medida pelo REPiTEXNet.</param>
        /// <param name="PressureReference">Valor de pressão medida pela referência.</param>
        /// <param name="SensorID">Id dos sensores a serem ajustados.</param>
        public void AdjustPressurePoint(float PressureSetpoint, float RegulatorPressure, float PressureReference, UInt32 SensorID)
        {
            // On a lost connection SetError sets eERROR, and the status check below then returns,
            // so no point is recorded.
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            // Points are taken only while a step is waiting; a call after the step has completed
            // does nothing.
            if (AdjustStatus != ePressureAdjustStatus.eWAITTING_FLOW)
            {
                return;
            }

            // A sensor is recorded only when its bit is set both in the pending mask and in
            // SensorID, with raw reading and temperature read from the device at this moment. With
            // pending Local|Remote and SensorID Local, only the local point is added and Remote
            // stays pending.
            if ((_AdjPending & SensorID & cREPiTEXNetConstants.LocalSensorID) != 0)
            {
                LocalSensorAdjustedPoints.Add(new cPressureAdjustedPoint(PressureSetpoint, RegulatorPressure, PressureReference, REPiTEXNet.Sensor.Raw, REPiTEXNet.TemperatureSensor.Temperature, _AdjIdx));
                _AdjPending &= ~cREPiTEXNetConstants.LocalSensorID;
            }

            if ((_AdjPending & SensorID & cREPiTEXNetConstants.RemoteSensorID) != 0)
            {
                RemoteSensorAdjustedPoints.Add(new cPressureAdjustedPoint(PressureSetpoint, RegulatorPressure, PressureReference, REPiTEXNet.SensorRemote.Raw, REPiTEXNet.TemperatureSensor.Temperature, _AdjIdx));
                _AdjPending &= ~cREPiTEXNetConstants.RemoteSensorID;
            }

            // Any remaining bit keeps the step open; bits other than the two sensor IDs are never
            // cleared here, so they keep it waiting.
            if (_AdjPending != 0)
            {
                AdjustStatus = ePressureAdjustStatus.eWAITTING_FLOW;
                return;
            }

            // Only a completed step advances the index, so the points both sensors record in one
            // step carry the same Idx.
            _AdjIdx++;
            AdjustStatus = ePressureAdjustStatus.eREADY_FOR_NEXT_STEP;
        }

        /// <summary>
        /// Método para informar que deve-se avaliar o sensor.
        /// </summary>
        /// <param name="SensorID">Id da nota do Sensor a ser avaliado.</param>
        public void SetSensorPending(UInt32 SensorID)
        {
            // On a lost connection the error check below returns without arming the step.
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            if (AdjustStatus == ePressureAdjustStatus.eERROR)
            {
                return;
            }

            // The mask is replaced, not merged, so a second call before the step completes drops
            // the sensors set earlier.
            _AdjPending = SensorID;
            AdjustStatus = ePressureAdjustStatus.eWAITTING_FLOW;
        }

        /// <summary>
        /// Método controle peara ver se está madindo o sensor
        /// </summary>
        /// <param name="SensorID">Id da nota do sensor a ser avaliado.</param>
        /// <returns></returns>
        public bool IsPending(UInt32 SensorID)
        {
            // Returns false in error whatever was asked; SetError has also emptied the mask.
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            if (AdjustStatus == ePressureAdjustStatus.eERROR)
            {
                return false;
            }

            return (_AdjPending & SensorID) != 0;
        }

        /// <summary>
        /// Salva os dados da calibração na EEPROM da REPiTEXNet.
        /// </summary>
        public void Save()
        {
            bool Result = true;

            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            if (AdjustStatus == ePressureAdjustStatus.eERROR)
            {
                return;
            }

            // The device's Save result decides the status: eDONE when it returns true, eERROR
            // otherwise.
            if (Result && REPiTEXNet.Save())
            {
                AdjustStatus = ePressureAdjustStatus.eDONE;
            }
            else
            {
                AdjustStatus = ePressureAdjustStatus.eERROR;
            }
        }

        public Boolean CalcCoeficients()
        {
            // Both sensors are fitted; the non-short-circuit & keeps the remote fit after a local failure.
            return this.CalcCoeficients(this.LocalSensorAdjustedPoints, this.REPiTEXNet.LocalSensorProperties)
                & this.CalcCoeficients(this.RemoteSensorAdjustedPoints, this.REPiTEXNet.RemoteSensorProperties);
        }

        /// <summary>
        /// The local bit wins when both are set, so only the local sensor is fitted; a mask with
        /// neither bit fits nothing and returns true.
        /// </summary>
        public Boolean CalcCoeficients(UInt32 SensorID)
        {
            if ((SensorID & cREPiTEXNetConstants.LocalSensorID) != 0)
            {
                return this.CalcCoeficients(this.LocalSensorAdjustedPoints, this.REPiTEXNet.LocalSensorProperties);
            }
            else if ((SensorID & cREPiTEXNetConstants.RemoteSensorID) != 0)
            {
                return this.CalcCoeficients(this.RemoteSensorAdjustedPoints, this.REPiTEXNet.RemoteSensorProperties);
            }

            return true;
        }

        /// <summary>
        /// Fits the given points into the given sensor properties and returns false when the solver
        /// throws. The unit factors, zero offset and mean temperature are written before solving,
        /// so they change even when the fit fails.
        /// </summary>
        public Boolean CalcCoeficients(SafeBindingList<cPressureAdjustedPoint> AdjustedPoints, cREPiTEXNetSensorProperties SensorProperties)
        {
            QuadraticInterpolation.cQuadraticInterpolation QI = new QuadraticInterpolation.cQuadraticInterpolation();
            QI.Clear();

            List<Double> Zeros = new List<Double>();
            List<Double> Temperatures = new List<Double>();

            // Both factors are reset to 1 on every fit.
            SensorProperties.PositiveFactor = 1;
            SensorProperties.NegativeFactor = 1;

            foreach (cPressureAdjustedPoint Adjust in AdjustedPoints)
            {
                // A zero-setpoint point pins Y to exactly 0 instead of the reference reading, and
                // its raw value feeds the zero estimate; every other point uses the reference
                // pressure as Y.
                if (Adjust.PressureSetpoint == 0)
                {
                    QI.AddXY(Adjust.RawRead, Adjust.PressureSetpoint);
                    Zeros.Add((Double)Adjust.RawRead);
                }
                else if (Adjust.PressureSetpoint > 0)
                {
                    QI.AddXY(Adjust.RawRead, Adjust.ReferencePressure);
                }
                else
                {
                    QI.AddXY(Adjust.RawRead, Adjust.ReferencePressure);
                }
                
                // Each point's temperature counts whatever its setpoint, and their mean is stored
                // with the fit.
                Temperatures.Add((Double)Adjust.Temperature);
            }

            // All X values are shifted by the mean raw zero, truncated to the whole count the
            // device stores, so the curve passes through the origin. For example, zero readings
            // of 1000 and 1002 give ZeroRaw 1001, and a raw 1501 becomes X 500.
            if (Zeros.Count > 0)
            {
                Double Zero = Math.Truncate(Accord.Statistics.Measures.Mean(Zeros.ToArray()));

                for (int i = 0; i < QI.Count; i++)
                {
                    QI[i].X -= Zero;
                }

                SensorProperties.ZeroRaw = (int)Zero;
            }
            else
            {
                SensorProperties.ZeroRaw = 0;
            }

            SensorProperties.Temperature = Accord.Statistics.Measures.Mean(Temperatures.ToArray());
            SensorProperties.Zero = 0;

            List<QuadraticInterpolation.cQuadraticPart> Result = null;

            try
            {
                // Any exception from the solver clears the stored curve, sets the part count to 0
                // and reports failure.
                Result = QI.Solve();
            }
            catch
            {
                SensorProperties.QInterpolationParts.Clear();
                SensorProperties.InterpolationParts = 0;

                return false;
            }

            SensorProperties.QInterpolationParts.Clear();

            // The current event setting is saved so it can be restored exactly, even if it was
            // already off.
            bool oldRaiseListChangedEvents = SensorProperties.QInterpolationParts.RaiseListChangedEvents;

            try
            {
                // Disable event while we perform the changes
                SensorProperties.QInterpolationParts.RaiseListChangedEvents = false;

                foreach (QuadraticInterpolation.cQuadraticPart QP in Result)
                {
                    SensorProperties.QInterpolationParts.Add(QP);
                }
            }
            finally
            {
                // Runs in finally so the setting comes back even if an Add throws.
                SensorProperties.QInterpolationParts.RaiseListChangedEvents = oldRaiseListChangedEvents;

                // When events are on, one reset notification replaces the per-item ones suppressed
                // above, so bound controls refresh once.
                if (SensorProperties.QInterpolationParts.RaiseListChangedEvents)
                {
                    SensorProperties.QInterpolationParts.ResetBindings();
                }
            }

            // The count is cast to Byte unchecked, so 256 or more parts wrap around; 256 becomes
            // 0.
            SensorProperties.InterpolationParts = (Byte)SensorProperties.QInterpolationParts.Count;

            return true;
        }

        public Boolean SendCoefs()
        {
            Boolean Result = true;
            // The non-short-circuit & runs all three device calls in order even after one fails,
            // and returns true only when each succeeded.
            return Result = Result & REPiTEXNet.setInterpolation() & REPiTEXNet.SetCurveConfig() & this.REPiTEXNet.Save();
        }

        #endregion

        #region Eventos
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (this.PropertyChanged != null)
            {
                // A null name asks listeners to reread all properties, including the status.
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }


        //Comunicação value listEvent -> BindingSource/DataGrid
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // With no subscriber the change simply goes unreported.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }
}
