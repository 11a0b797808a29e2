/*
 * Holds one recorded calibration reading: setpoint, regulator and reference pressures, measured
 * and raw values, temperature, point index, timestamp and relative error. Each setter raises
 * PropertyChanged only when the new value differs, so bound views update without redundant events.
 * The full constructor writes the backing fields directly, so it raises nothing, and it derives
 * Error from the measured and reference pressures. refresh raises the event with a null name so
 * that bindings reread every property.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTra
{
    public class cPressureCalibratedPoint : INotifyPropertyChanged
    {
        #region Public Properties
        private float _PressureSetpoint;
        [DisplayName("Setpoint de pressão")]
        public float PressureSetpoint
        {
            get
            {
                return _PressureSetpoint;
            }
            set
            {
                // Exact float comparison: assigning an equal value raises no event, while NaN
                // never equals itself, so assigning NaN raises the event every time.
                if (value != _PressureSetpoint)
                {
                    _PressureSetpoint = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private float _RegulatorPressure;
        [DisplayName("Pressão do regulador")]
        public float RegulatorPressure
        {
            get
            {
                return _RegulatorPressure;
            }
            set
            {
                if (value != _RegulatorPressure)
                {
                    _RegulatorPressure = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private float _ReferencePressure;
        [DisplayName("Pressão de referência")]
        public float ReferencePressure
        {
            get
            {
                return _ReferencePressure;
            }
            set
            {
                if (value != _ReferencePressure)
                {
                    _ReferencePressure = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private float _PressureRead;
        [DisplayName("Pressão medida")]
        public float PressureRead
        {
            get
            {
                return _PressureRead;
            }
            set
            {
                if (value != _PressureRead)
                {
                    _PressureRead = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private float _RawRead;
        [DisplayName("Valor Raw")]
        public float RawRead
        {
            get
            {
                return _RawRead;
            }
            set
            {
                if (value != _RawRead)
                {
                    _RawRead = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Relative error as a fraction of the reference pressure, not a percentage; only the full
        /// constructor derives it, and the setter stores any value as given.
        /// </summary>
        private float _Error;
        [DisplayName("Erro do ponto medido")]
        public float Error
        {
            get
            {
                return _Error;
            }
            set
            {
                if (value != _Error)
                {
                    _Error = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private float _ErrorTolerance;
        [DisplayName("Tolerância de erro")]
        public float ErrorTolerance
        {
            get
            {
                return _ErrorTolerance;
            }
            set
            {
                if (value != _ErrorTolerance)
                {
                    _ErrorTolerance = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private float _Temperature;
        [DisplayName("Temperatura")]
        public float Temperature
        {
            get
            {
                return _Temperature;
            }
            set
            {
                if (value != _Temperature)
                {
                    _Temperature = value;
                    NotifyPropertyChanged();
                }
            }
        }
        private int _Idx;
        [DisplayName("Ponto de calibração")]
        public int Idx
        {
            get
            {
                return _Idx;
            }
            set
            {
                if (value != _Idx)
                {
                    _Idx = value;
                    NotifyPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Set to local time by the full constructor; the default constructor leaves it at
        /// DateTime.MinValue.
        /// </summary>
        private DateTime _TimeStamp;
        [DisplayName("Data e hora")]
        public DateTime TimeStamp
        {
            get
            {
                return _TimeStamp;
            }
            set
            {
                if (value != _TimeStamp)
                {
                    _TimeStamp = value;
                    NotifyPropertyChanged();
                }
            }
        }



        #endregion
        #region Constructors

        /// <summary>
        /// Leaves every value at zero; used where points are created empty and filled through the
        /// setters.
        /// </summary>
        public cPressureCalibratedPoint()
        {

        }
        public cPressureCalibratedPoint(float PressureSetpoint, float RegulatorPressure, float ReferencePressure, float PressureRead, float RawRead,
            float Temperature, int Idx, float ErrorTolerance)
        {
            this._PressureSetpoint = PressureSetpoint;
            this._RegulatorPressure = RegulatorPressure;
            this._ReferencePressure = ReferencePressure;
            this._PressureRead = PressureRead;
            this._RawRead = RawRead;
            this._Temperature = Temperature;
            this._Idx = Idx;
            // Local time, not UTC.
            this._TimeStamp = DateTime.Now;
            this._ErrorTolerance = ErrorTolerance;
            // Error is (PressureRead - ReferencePressure) / ReferencePressure; for example, a read
            // of 101000 against a reference of 100000 gives 0.01. A zero setpoint forces 0. A zero
            // reference with a nonzero setpoint gives infinity or NaN, since float division does
            // not throw.
            if (PressureSetpoint == 0.0)
                this._Error = 0;
            else this._Error = (float)((this._PressureRead - this._ReferencePressure) / this._ReferencePressure);
        }

        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// The attribute applies to the compiler-generated delegate field, so subscribers are left
        /// out when the object is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name tells binding clients that all properties may have changed.
        /// </summary>
        public void refresh()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        // Create the NotifyPropertyChanged method to raise the event
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
