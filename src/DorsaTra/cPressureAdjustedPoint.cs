/*
 * Holds one recorded calibration point as a bindable row: setpoint, regulator and reference
 * pressures, raw reading, temperature, step index and capture time. Each property setter stores a
 * new value and raises PropertyChanged only when it differs from the stored one, so a grid bound
 * to a list of these rows redraws only the cells that changed. The parameterized constructor fills
 * the fields directly and stamps the local time without raising events. refresh asks listeners to
 * reread every property at once.
 */
using System;
using System.ComponentModel;
using LandaTra;

namespace DorsaTra
{
    //Classe que expões os parâmetros da calibração no formato de pressão
    public class cPressureAdjustedPoint : INotifyPropertyChanged
    {
        private float _PressureSetpoint;
        private float _RegulatorPressure;
        private float _ReferencePressure;
        //Valor do RAW
        private float _RawRead;
        private float _Temperature;
        private Int32 _Idx;
        private DateTime _TimeStamp;

        [DisplayName("Setpoint de pressão")]
        public float PressureSetpoint
        {
            get { return _PressureSetpoint; }
            set
            {
                // Floats compare by value here, so assigning the same number raises nothing; NaN
                // never equals itself, so assigning NaN raises the event on every set.
                if (value != _PressureSetpoint)
                {
                    _PressureSetpoint = value;
                    NotifyPropertyChanged("PressureSetpoint");
                }
            }
        }

        [DisplayName("Pressão do regulador")]
        public float RegulatorPressure
        {
            get { return _RegulatorPressure; }
            set
            {
                if (value != _RegulatorPressure)
                {
                    _RegulatorPressure = value;
                    NotifyPropertyChanged("RegulatorPressure");
                }
            }
        }

        [DisplayName("Pressão de referência")]
        public float ReferencePressure
        {
            get { return _ReferencePressure; }
            set
            {
                if (value != _ReferencePressure)
                {
                    _ReferencePressure = value;
                    NotifyPropertyChanged("ReferencePressure");
                }
            }
        }

        [DisplayName("Valor RAW")]
        public float RawRead
        {
            get { return _RawRead; }
            set
            {
                if (value != _RawRead)
                {
                    _RawRead = value;
                    NotifyPropertyChanged("RawRead");
                }
            }
        }

        [DisplayName("Temperatura")]
        public float Temperature
        {
            get { return _Temperature; }
            set
            {
                if (value != _Temperature)
                {
                    _Temperature = value;
                    NotifyPropertyChanged("Temperature");
                }
            }
        }

        [DisplayName("Ponto de ajuste")]
        public Int32 Idx
        {
            get { return _Idx; }
            set
            {
                if (value != _Idx)
                {
                    _Idx = value;
                    NotifyPropertyChanged("Idx");
                }
            }
        }

        [DisplayName("Data e hora")]
        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set
            {
                // DateTime equality compares ticks only, so a value with the same instant but a
                // different Kind counts as unchanged and raises nothing.
                if (value != _TimeStamp)
                {
                    _TimeStamp = value;
                    NotifyPropertyChanged("TimeStamp");
                }
            }
        }

        /// <summary>
        /// Leaves every number at zero and TimeStamp at DateTime.MinValue; each setter used
        /// afterwards raises its own event.
        /// </summary>
        public cPressureAdjustedPoint()
        { }

        public cPressureAdjustedPoint(float PressureSetpoint, float RegulatorPressure, float ReferencePressure, float RawRead, float Temperature, Int32 Idx)
        {
            _PressureSetpoint = PressureSetpoint;
            _RegulatorPressure = RegulatorPressure;
            _ReferencePressure = ReferencePressure;
            _RawRead = RawRead;
            _Temperature = Temperature;
            _Idx = Idx;
            // The point is stamped with the local clock when the object is built, after the caller
            // has already read the values passed in.
            _TimeStamp = DateTime.Now;
        }

        #region Eventos
        /// <summary>
        /// The field target applies NonSerialized to the event's hidden delegate field, so
        /// subscribers are left out when the object is serialized by a formatter that honors the
        /// attribute.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (this.PropertyChanged != null)
            {
                // A null property name tells binding listeners that all properties may have
                // changed, so they reread the whole row.
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }


        //Comunicação value listEvent -> BindingSource/DataGrid
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // Callers pass the name as an explicit string, so it must match the property exactly
            // for a bound cell to update; the CallerMemberName default only applies when the
            // argument is left out.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
