/*
 * Stores a pressure sensor's positive and negative ranges and its unit, and uses cPressureUnit to
 * convert pressure values to that unit or format them as strings. Unit and UnitIndex both read and
 * write one field, and a change through either raises both notifications. The class is marked
 * serializable, but Owner and the event subscribers are non-serialized and are not persisted.
 * NotifyPropertyChanged marshals handlers by the same rule as the regulator class.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OBMETIA.Tools;

namespace DorsaTra
{
    [Serializable]
    public class cPressureSensorConfiguration : INotifyPropertyChanged
    {
        #region variaveis
        /// <summary>
        /// triger o evento em uma interface que pertence a esse objeto
        /// </summary>
        [NonSerialized, SkipProperty]
        private Object Owner;

        /// <summary>
        /// Escala para medidas positivas do sensor de pressao
        /// </summary>
        protected double _PositiveRange;
        /// <summary>
        /// Escala para medidas negativas do sensor de pressao
        /// </summary>
        protected double _NegativeRange;

        protected ePressureUnits _Unit;
        #endregion

        #region Fabrica
        /// <summary>
        /// Inicializa as variaveis
        /// </summary>
        public cPressureSensorConfiguration()
        {
            // Both ranges start at zero and the unit at ePUNIT_PA, so conversions use that unit
            // until Unit or UnitIndex is set.
            _NegativeRange = 0.0;
            _PositiveRange = 0.0;
            _Unit = ePressureUnits.ePUNIT_PA;
            Owner = null;
        }

        public cPressureSensorConfiguration(Object Owner)
            : this()
        {
            this.Owner = Owner;
        }
        #endregion

        [DisplayName("Range positivo")]
        public double PositiveRange
        {
            get
            {
                return _PositiveRange;
            }
            set
            {
                if (value != _PositiveRange)
                {
                    _PositiveRange = value;
                    NotifyPropertyChanged("PositiveRange");
                }
            }
        }

        [DisplayName("Range negativo")]
        public double NegativeRange
        {
            get
            {
                return _NegativeRange;
            }
            set
            {
                if (value != _NegativeRange)
                {
                    _NegativeRange = value;
                    NotifyPropertyChanged("NegativeRange");
                }
            }
        }
        public virtual ePressureUnits Unit
        {
            get
            {
                return _Unit;
            }
            set
            {
                if (value!=_Unit)
                {
                    _Unit = value;
                    NotifyPropertyChanged("Unit");
                    // UnitIndex reads the same field, so its listeners are notified as well.
                    NotifyPropertyChanged("UnitIndex");
                }
            }
        }

        public virtual int UnitIndex
        {
            get
            {
                // Exposes the enum's underlying integer value for index-based bindings.
                return (int)_Unit;
            }
            set
            {
                if (value!=(int)_Unit)
                {
                    // The integer is cast without a range check, so any value is stored and Unit
                    // then returns it as the enum.
                    _Unit = (ePressureUnits)value;
                    NotifyPropertyChanged("UnitIndex");
                    NotifyPropertyChanged("Unit");
                }
            }
        }

        /// <summary>
        /// Both conversion methods get the unit through this virtual call, so an override changes
        /// the unit for numbers and strings alike.
        /// </summary>
        public virtual ePressureUnits PressureUnitBaseOnConfig()
        {
            return Unit;
        }

        public virtual double PressureBasedOnConfig(double value)
        {
            // Passes the value and the configured unit to the helper and returns its result
            // unchanged.
            value = cPressureUnit.convertPressureUnit(value, PressureUnitBaseOnConfig());
            
            return value;
        }

        public virtual string PressureStringBaseOnConfig(double value)
        {
            // The value is converted here, so callers pass the unconverted value; passing a
            // PressureBasedOnConfig result would convert it twice. PositiveRange and the true flag
            // go to the formatter unchanged.
            value = PressureBasedOnConfig(value);
            return cPressureUnit.GetPressureString(value, PressureUnitBaseOnConfig(), PositiveRange, true);
        }



        /// <summary>
        /// Evento que indica se uma propriedade foi alterada.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;


        public void refresh()
        {
            // A null name notifies all properties at once and calls handlers on the current
            // thread, without Owner marshaling.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        protected void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (this.PropertyChanged != null)
            {
                foreach (PropertyChangedEventHandler handler in this.PropertyChanged.GetInvocationList())
                {
                    ISynchronizeInvoke syncInvoke;
                    // If Owner is set it decides marshaling for all handlers; otherwise each
                    // handler's own target is checked for InvokeRequired.
                    if (this.Owner == null)
                        syncInvoke = handler.Target as ISynchronizeInvoke;
                    else
                        syncInvoke = this.Owner as ISynchronizeInvoke;

                    if ((syncInvoke != null) && (syncInvoke.InvokeRequired))
                        syncInvoke.BeginInvoke(handler, new object[] { this, new PropertyChangedEventArgs(propertyName) });
                    else
                        handler.DynamicInvoke(new object[] { this, new PropertyChangedEventArgs(propertyName) });
                }
            }
        }
    }
}
