/*
 * Holds one row of the flow range table that cFlowControl chooses from: Io selects the row by
 * digital output bits, and Flow, Pressure and Tolerance set the pressure estimate and the accepted
 * flow band. Each property setter raises PropertyChanged with its own name so a bound list or grid
 * refreshes that value, while refresh signals a change to all properties at once. Rows can be
 * binary-serialized, but their event subscribers are not.
 */
using System;
using System.ComponentModel;


namespace DorsaTra
{
    [Serializable]
    class cFlowControlRange : INotifyPropertyChanged
    {
        private Double _pressure;
        private Double _flow;
        private Double _tolerance;

        /// <summary>
        /// cFlowControl compares only the low five bits of this value with the digital output
        /// state.
        /// </summary>
        private UInt32 _io;
        private Double _flowStab;
        private Double _presureStab;
        private UInt32 _stabTime;

        public Double Pressure
        {
            get
            {
                return _pressure;
            }
            set
            {
                _pressure = value;
                NotifyPropertyChanged();
            }
        }

        public Double Flow
        {
            get
            {
                return _flow;
            }
            set
            {
                _flow = value;
                NotifyPropertyChanged();
            }
        }

        public Double Tolerance
        {
            get
            {
                return _tolerance;
            }
            set
            {
                _tolerance = value;
                NotifyPropertyChanged();
            }
        }

        public UInt32 Io
        {
            get
            {
                return _io;
            }
            set
            {
                _io = value;
                NotifyPropertyChanged();
            }
        }

        public Double FlowStab
        {
            get
            {
                return _flowStab;
            }
            set
            {
                _flowStab = value;
                NotifyPropertyChanged();
            }
        }

        public Double PresureStab
        {
            get
            {
                return _presureStab;
            }
            set
            {
                _presureStab = value;
                NotifyPropertyChanged();
            }
        }

        public UInt32 StabTime
        {
            get
            {
                return _stabTime;
            }
            set
            {
                _stabTime = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Excluded from serialization, so handlers attached at runtime are not written out and a
        /// deserialized row starts with none.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null property name in PropertyChangedEventArgs tells bindings that every property may
        /// have changed.
        /// </summary>
        public void refresh()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
