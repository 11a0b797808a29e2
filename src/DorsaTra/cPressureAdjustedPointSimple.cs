/*
 * Holds a reduced calibration row for data binding: a reference value, a raw reading and a step
 * index. Setters raise PropertyChanged only when the value actually changes. The only constructor
 * fills all three fields without raising events, so each instance starts with caller-supplied
 * values.
 */
using System;
using System.ComponentModel;
using LandaTra;

namespace DorsaTra
{
    public class cPressureAdjustedPointSimple : INotifyPropertyChanged
    {
        private float _ReferencePressure;
        //Valor do RAW
        private float _RawRead;
        private Int32 _Idx;

        [DisplayName("Vazão de referência")]
        public float ReferencePressure
        {
            get { return _ReferencePressure; }
            set
            {
                // NaN never equals the stored value, so setting NaN raises the event every time.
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

        /// <summary>
        /// Assigns the fields directly, so building a row notifies no listener.
        /// </summary>
        public cPressureAdjustedPointSimple(float ReferencePressure, float RawRead, Int32 Idx)
        {
            _ReferencePressure = ReferencePressure;
            _RawRead = RawRead;
            _Idx = Idx;
        }

        #region Eventos
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (this.PropertyChanged != null)
            {
                // Passing null as the name asks bound controls to reread every property of this
                // row.
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }


        //Comunicação value listEvent -> BindingSource/DataGrid
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = "")
        {
            // The name strings passed by the setters must match the property names, or bound cells
            // will not refresh.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
