/*
 * Holds one calibration point: its pressure setpoint, which device sensors it applies to, the
 * digital output byte and vent time, and the stability thresholds the procedure loads into its
 * sensors before reading. The properties carry display names and categories for a property grid
 * and raise PropertyChanged on every set. NotifyPropertyChanged delivers each handler on the
 * thread of a synchronizing object, taken from Owner when one is set and from the handler's own
 * target otherwise. Points can therefore be changed from a worker thread while bound to a form.
 */
using System;
using System.ComponentModel;
using OBMETIA.Tools;
using System.Windows.Forms;

namespace DorsaTra
{
    [Serializable]
    public class cPressurePoint : INotifyPropertyChanged
    {
        /// <summary>
        /// Object whose thread receives change notifications; it is excluded from serialization, so
        /// a deserialized point has none and falls back to each handler's target.
        /// </summary>
        [NonSerialized]
        [SkipProperty()]
        public Object Owner;

        private Single _PressureSetpoint;
        private Boolean _LocalSensor;
        private Boolean _RemoteSensor;
        /// <summary>
        /// Base output word; the calibration procedure overrides bits 5 to 7 with its valve bits.
        /// </summary>
        private Byte _Outputs;
        /// <summary>
        /// Vent time in milliseconds, compared against the procedure's stopwatch. With 0 the
        /// exhaust valve stays open during the point; a negative value keeps it closed and skips
        /// venting.
        /// </summary>
        private Int32 _ExhaustTime;

        private Double _deltaConsideredStable;
        private Double _rateConsideredStable;
        private UInt32 _timeToConsiderStable;

        [DisplayName("Setpoint de pressão")]
        public Single PressureSetpoint
        {
            get
            {
                return _PressureSetpoint;
            }
            set
            {
                _PressureSetpoint = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Sensor U7")]
        public Boolean LocalSensor
        {
            get
            {
                return _LocalSensor;
            }
            set
            {
                _LocalSensor = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Sensor SENSOR_AUX")]
        public Boolean RemoteSensor
        {
            get
            {
                return _RemoteSensor;
            }
            set
            {
                _RemoteSensor = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Saídas digitais")]
        public Byte Outputs
        {
            get
            {
                return _Outputs;
            }
            set
            {
                _Outputs = value;
                NotifyPropertyChanged();
            }
        }

        [DisplayName("Tempo de escape")]
        public Int32 ExhaustTime
        {
            get
            {
                return _ExhaustTime;
            }
            set
            {
                _ExhaustTime = value;
                NotifyPropertyChanged();
            }
        }

        [Description("Diferença considerad estável")]
        [DisplayName("Delta estável")]
        [Category("Configurações")]
        public Double DeltaToConsiderStable
        {
            get
            {
                return _deltaConsideredStable;
            }
            set
            {
                _deltaConsideredStable = value;
                NotifyPropertyChanged();
            }
        }

        [Description("Taxa considerarada estável")]
        [DisplayName("Taxa estável")]
        [Category("Configurações")]
        public Double RateToConsiderStable
        {
            get
            {
                return _rateConsideredStable;
            }
            set
            {
                _rateConsideredStable = value;
                NotifyPropertyChanged();
            }
        }

        [Description("Tempo considerado estável")]
        [DisplayName("Tempo de estabilização")]
        [Category("Configurações")]
        public UInt32 TimeToConsiderStable
        {
            get
            {
                return _timeToConsiderStable;
            }
            set
            {
                _timeToConsiderStable = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to a zero setpoint, no sensors, no outputs or venting, and thresholds of delta
        /// 1, rate 1 and time 1000.
        /// </summary>
        public cPressurePoint()
        {
            this._PressureSetpoint = 0;
            this._LocalSensor = false;
            this._RemoteSensor = false;
            this._Outputs = 0;
            this._ExhaustTime = 0;
            this._timeToConsiderStable = 1000;
            this._rateConsideredStable = 1;
            this._deltaConsideredStable = 1;

            Owner = null;
        }

        public cPressurePoint(Object Owner) : this()
        {
            this.Owner = Owner;
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so it sets every field itself,
        /// including Owner.
        /// </summary>
        public cPressurePoint(Single PressureSetpoint, Boolean LocalSensor, Boolean RemoteSensor, Byte Outputs, Int32 Exhaust, Double DeltaToConsiderStable, Double RateToConsiderStable, UInt32 TimeToConsiderStable)
        {
            this._PressureSetpoint = PressureSetpoint;
            this._LocalSensor = LocalSensor;
            this._RemoteSensor = RemoteSensor;
            this._Outputs = Outputs;
            this._ExhaustTime = Exhaust;
            this._timeToConsiderStable = TimeToConsiderStable;
            this._rateConsideredStable = RateToConsiderStable;
            this._deltaConsideredStable = DeltaToConsiderStable;

            Owner = null;
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises a null property name, meaning all properties changed, directly on the calling
        /// thread without the marshalling that NotifyPropertyChanged does.
        /// </summary>
        public void refresh()
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        /// <summary>
        /// Invokes each subscriber separately. When the chosen synchronizing object reports
        /// InvokeRequired, the call is queued with BeginInvoke and this method returns before that
        /// handler runs. Otherwise the handler runs at once through DynamicInvoke, which wraps any
        /// exception it throws in TargetInvocationException.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                foreach (Delegate del in this.PropertyChanged.GetInvocationList())
                {
                    ISynchronizeInvoke isi = null;

                    // When Owner is set, it decides the thread for all handlers. Without it, a
                    // handler whose target is a control or form is marshalled to that object's
                    // thread, and other handlers run inline.
                    if (this.Owner == null)
                    {
                        isi = del.Target as ISynchronizeInvoke;
                    }
                    else
                    {
                        isi = this.Owner as ISynchronizeInvoke;
                    }

                    if (isi != null && isi.InvokeRequired)
                    {
                        object[] OParams = new object[2];
                        OParams[0] = this;
                        OParams[1] = new PropertyChangedEventArgs(propertyName);
                        isi.BeginInvoke(del, OParams);
                    }
                    else
                    {
                        object[] OParams = new object[2];
                        OParams[0] = this;
                        OParams[1] = new PropertyChangedEventArgs(propertyName);

                        del.DynamicInvoke(OParams);
                    }
                }
            }
        }

    }
}
