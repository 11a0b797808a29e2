/*
 * Runs a check of a device's local and remote pressure sensors. Each step records, for every
 * pending sensor, the reference pressure next to the pressure and raw value the device reports,
 * with a tolerance. Start trims old points, SetSensorPending arms sensors, and
 * CalibratePressurePoint records points and clears their bits until the step completes. Save then
 * passes the run only if every point of the sensors chosen in Start is within tolerance; it writes
 * nothing to the device. A disconnected device sets eERROR.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using LandaTra;

namespace DorsaTra
{
    public class cREPiTEXNetToCalibrate : INotifyPropertyChanged
    {
        #region Variáveis
            
        private ePressureCalibrationDirection CalibrationDirection;
        /// <summary>
        /// Sensors chosen by Start and the only lists Save checks; it starts at 0, so a Save before
        /// any Start checks no list.
        /// </summary>
        private UInt32 SensorIDToCalibrate;

        private cREPiTEXNet _REPiTEXNet;
        private ePressureCalibrationStatus _CalibrationStatus;
        private SafeBindingList<cPressureCalibratedPoint> _LocalSensorCalibratedPoints;
        private SafeBindingList<cPressureCalibratedPoint> _RemoteSensorCalibratedPoints;
        /// <summary>
        /// Step number shared by all points recorded in one step.
        /// </summary>
        private int _CalIdx;
        /// <summary>
        /// Bits of sensors still to be read in the current step.
        /// </summary>
        private UInt32 _CalPending;

        #endregion

        #region Construtor

        public cREPiTEXNetToCalibrate(cREPiTEXNet REPiTEXNet)
        {
            _REPiTEXNet = REPiTEXNet;
            _LocalSensorCalibratedPoints = new SafeBindingList<cPressureCalibratedPoint>();
            _RemoteSensorCalibratedPoints = new SafeBindingList<cPressureCalibratedPoint>();
            _CalIdx = 0;
            _CalPending = 0;
            // Set through the property, so a differing initial status raises PropertyChanged.
            CalibrationStatus = ePressureCalibrationStatus.eSTAND_BY;
            SensorIDToCalibrate = 0;
        }

        /// <summary>
        /// Leaves recorded points in place; only the pending mask and the status are reset.
        /// </summary>
        public void Stop()
        {
            _CalPending = 0;
            CalibrationStatus = ePressureCalibrationStatus.eSTAND_BY;
        }
        
        /// <summary>
        /// With the mask emptied, IsPending returns false afterwards.
        /// </summary>
        public void SetError()
        {
            _CalPending = 0;
            CalibrationStatus = ePressureCalibrationStatus.eERROR;
        }

        #endregion

        #region Propriedades

        [DisplayName("REPiTEXNet")]
        public cREPiTEXNet REPiTEXNet
        {
            get { return _REPiTEXNet; }
            set
            {
                // There is no equality check here, so each assignment notifies.
                _REPiTEXNet = value;
                NotifyPropertyChanged("REPiTEXNet");
            }
        }

        [DisplayName("Status")]
        public ePressureCalibrationStatus CalibrationStatus
        {
            get { return _CalibrationStatus; }
            private set
            {
                if (value != _CalibrationStatus)
                {
                    _CalibrationStatus = value;
                    NotifyPropertyChanged("CalibrationStatus");
                }
            }
        }
        
        public SafeBindingList<cPressureCalibratedPoint> LocalSensorCalibratedPoints{
            get { return _LocalSensorCalibratedPoints; }
            private set
            {
                if (value != _LocalSensorCalibratedPoints)
                {
                    _LocalSensorCalibratedPoints = value;
                    NotifyPropertyChanged("LocalSensorCalibratedPoints");
                }
            }
        }

        public SafeBindingList<cPressureCalibratedPoint> RemoteSensorCalibratedPoints
        {
            get { return _RemoteSensorCalibratedPoints; }
            private set
            {
                if (value != _RemoteSensorCalibratedPoints)
                {
                    _RemoteSensorCalibratedPoints = value;
                    NotifyPropertyChanged("RemoteSensorCalibratedPoints");
                }
            }
        }

        #endregion

        #region Métodos

        /// <summary>
        /// Método para início de nova calibração.
        /// </summary>
        /// <param name="CalibrationDirection">Direção da calibração.</param>
        /// <param name="SensorIDToCalibrate">Id dos sensores a serem calibrados.</param>
        public void Start(ePressureCalibrationDirection CalibrationDirection, UInt32 SensorIDToCalibrate)
        {
            this.CalibrationDirection = CalibrationDirection;
            this.SensorIDToCalibrate = SensorIDToCalibrate;

            // Direction and sensors were stored above before this check, so a failed Start still
            // changes what a later Save would examine.
            if ((_REPiTEXNet == null) || (_REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED))
            {
                SetError();
                return;
            }

            // Bidirectional runs clear every old point of the selected sensors.
            if (CalibrationDirection == ePressureCalibrationDirection.eBIDIRECTIONAL)
            {
                if ((SensorIDToCalibrate & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    LocalSensorCalibratedPoints.Clear();
                }

                if ((SensorIDToCalibrate & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    RemoteSensorCalibratedPoints.Clear();
                }
            }
            else if (CalibrationDirection == ePressureCalibrationDirection.ePOSITIVE)
            {
                // A positive run keeps only old negative-setpoint points; old setpoints -5, 0 and
                // 5 leave -5.
                if ((SensorIDToCalibrate & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    // The snapshot lets the old points be read while the live list is cleared and
                    // refilled, so bound controls see one clear followed by the kept rows.
                    List<cPressureCalibratedPoint> Del = LocalSensorCalibratedPoints.ToList();

                    LocalSensorCalibratedPoints.Clear();

                    foreach (cPressureCalibratedPoint V in Del)
                    {
                        if (V.PressureSetpoint < 0)
                        {
                            LocalSensorCalibratedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }

                if ((SensorIDToCalibrate & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    List<cPressureCalibratedPoint> Del = RemoteSensorCalibratedPoints.ToList();

                    RemoteSensorCalibratedPoints.Clear();

                    foreach (cPressureCalibratedPoint V in Del)
                    {
                        if (V.PressureSetpoint < 0)
                        {
                            RemoteSensorCalibratedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }

            }
            else if (CalibrationDirection == ePressureCalibrationDirection.eNEGATIVE)
            {
                // A negative run keeps points at zero or above, so the zero point is not retaken.
                if ((SensorIDToCalibrate & cREPiTEXNetConstants.LocalSensorID) != 0)
                {
                    List<cPressureCalibratedPoint> Del = LocalSensorCalibratedPoints.ToList();
                    LocalSensorCalibratedPoints.Clear();

                    foreach (cPressureCalibratedPoint V in Del)
                    {
                        if (V.PressureSetpoint >= 0)
                        {
                            LocalSensorCalibratedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }

                if ((SensorIDToCalibrate & cREPiTEXNetConstants.RemoteSensorID) != 0)
                {
                    List<cPressureCalibratedPoint> Del = RemoteSensorCalibratedPoints.ToList();
                    RemoteSensorCalibratedPoints.Clear();

                    foreach (cPressureCalibratedPoint V in Del)
                    {
                        if (V.PressureSetpoint >= 0)
                        {
                            RemoteSensorCalibratedPoints.Add(V);
                        }
                    }
                    Del.Clear();
                }
            }

            // Any Start that passes the connection check resets index, mask and status, replacing
            // an earlier eERROR.
            _CalIdx = 0;
            _CalPending = 0;
            CalibrationStatus = ePressureCalibrationStatus.eSTAND_BY;
        }

        /// <summary>
        /// Método para calibração do ponto selecionado.
        /// </summary>
        /// <param name="RegulatorSetpoint">Valor de setpoint de pressão do regulador.</param>
        /// <param name="RegulatorPressure">Valor de pressão medida pelo REPiTEXNet.</param>
        /// <param name="PressureReference">Valor de pressão medida pela referência.</param>
        /// <param name="ReferenceUnit">Unidade da pressão de referência.</param>
        /// <param name="ErrorTolerance">Tolerância de erro do ponto.</param>
        /// <param name="SensorID">Id dos sensores a serem calibrados.</param>
        public void CalibratePressurePoint(float RegulatorSetpoint, float RegulatorPressure, float PressureReference, ePressureUnits ReferenceUnit, float ErrorTolerance, UInt32 SensorID)
        {
            // A lost connection sets eERROR, after which the status check returns without
            // recording.
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            if (CalibrationStatus != ePressureCalibrationStatus.eWAITTING_FLOW)
            {
                return;
            }

            // Each sensor is recorded only if pending and named in SensorID; its current pressure,
            // raw count and the temperature are captured with the step index and the given
            // tolerance.
            if ((_CalPending & cREPiTEXNetConstants.LocalSensorID & SensorID) != 0)
            {
                LocalSensorCalibratedPoints.Add(new cPressureCalibratedPoint(RegulatorSetpoint, RegulatorPressure, PressureReference, REPiTEXNet.Sensor.Pressure, REPiTEXNet.Sensor.Raw, REPiTEXNet.TemperatureSensor.Temperature, _CalIdx, ErrorTolerance));
                _CalPending &= ~cREPiTEXNetConstants.LocalSensorID;
            }

            if ((_CalPending & cREPiTEXNetConstants.RemoteSensorID & SensorID) != 0)
            {
                RemoteSensorCalibratedPoints.Add(new cPressureCalibratedPoint(RegulatorSetpoint, RegulatorPressure, PressureReference, REPiTEXNet.SensorRemote.Pressure, REPiTEXNet.SensorRemote.Raw, REPiTEXNet.TemperatureSensor.Temperature, _CalIdx, ErrorTolerance));
                _CalPending &= ~cREPiTEXNetConstants.RemoteSensorID;
            }

            // With bits still set the step stays open for the next call.
            if (_CalPending != 0)
            {
                CalibrationStatus = ePressureCalibrationStatus.eWAITTING_FLOW;
                return;
            }

            // The index advances only once all pending sensors have been recorded, so the points
            // of one step share it.
            _CalIdx++;
            CalibrationStatus = ePressureCalibrationStatus.eREADY_FOR_NEXT_STEP;
        }
        
        /// <summary>
        /// Método para informar que deve-se avaliar o sensor.
        /// </summary>
        /// <param name="SensorID">Id da nota do Sensor a ser avaliado.</param>
        public void SetSensorPending(UInt32 SensorID)
        {
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            // Bits are OR-ed into the mask, so calling once per sensor arms both; Local then
            // Remote gives Local|Remote.
            if (CalibrationStatus != ePressureCalibrationStatus.eERROR)
            {
                _CalPending |= SensorID;
                CalibrationStatus = ePressureCalibrationStatus.eWAITTING_FLOW;
                
            }
            else
            {
                // In error the mask is emptied instead, so nothing stays pending.
                _CalPending = 0;
            }
        }

        /// <summary>
        /// Método controle peara ver se está madindo o sensor
        /// </summary>
        /// <param name="SensorID">Id da nota do sensor a ser avaliado.</param>
        /// <returns></returns>
        public bool IsPending(UInt32 SensorID)
        {
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            // In error no sensor is reported pending, whatever bits were asked for.
            if (CalibrationStatus == ePressureCalibrationStatus.eERROR)
            {
                return false;
            }

            return (_CalPending & SensorID) != 0;
        }

        /// <summary>
        /// Avalia os pontos calibrados e define o resultado da calibração.
        /// </summary>
        public void Save()
        {
            // A lost connection makes the check below return, leaving eERROR.
            if (REPiTEXNet.ConnectionStatus != eConnectionStatus.eCONNECTED)
            {
                SetError();
            }

            if (CalibrationStatus == ePressureCalibrationStatus.eERROR)
            {
                return;
            }

            Boolean Error = false;

            if ((SensorIDToCalibrate & cREPiTEXNetConstants.LocalSensorID) != 0)
            {
                foreach (cPressureCalibratedPoint Calibrate in LocalSensorCalibratedPoints)
                {
                    // Magnitudes are compared, so the sign of either value is ignored: an error of
                    // -0.3 against a tolerance of 0.2 fails, while 0.15 passes. The first failing
                    // point stops the scan of that list.
                    if (Math.Abs(Calibrate.Error) > Math.Abs(Calibrate.ErrorTolerance))
                    {
                        CalibrationStatus = ePressureCalibrationStatus.eDONE_FAIL;
                        Error = true;
                        break;
                    }

                }
            }

            // The remote list is still scanned after a local failure, but the result stays
            // eDONE_FAIL.
            if ((SensorIDToCalibrate & cREPiTEXNetConstants.RemoteSensorID) != 0)
            {
                foreach (cPressureCalibratedPoint Calibrate in RemoteSensorCalibratedPoints)
                {
                    if (Math.Abs(Calibrate.Error) > Math.Abs(Calibrate.ErrorTolerance))
                    {
                        CalibrationStatus = ePressureCalibrationStatus.eDONE_FAIL;
                        Error = true;
                        break;
                    }

                }
            }

            // With no failing point, including when both lists are empty or no sensor was
            // selected, the run succeeds.
            if (!Error)
            {
                CalibrationStatus = ePressureCalibrationStatus.eDONE_SUCCESS;
            }
        }

        #endregion

        #region Eventos
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (this.PropertyChanged != null)
            {
                // A null name asks bound controls to reread every property.
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }


        //Comunicação value listEvent -> BindingSource/DataGrid
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // Nothing is raised when no one has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

    }

}
