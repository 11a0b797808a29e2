/*
 * Holds a pressure regulator's state: its sensor, setpoint, reached flag, tolerance and connection
 * status. Each property raises PropertyChanged only when the assigned value differs from the
 * stored one. The control methods are virtual and mostly empty; only Connect and Disconnect change
 * anything here, by setting ConnectionStatus. NotifyPropertyChanged sends each handler to the
 * thread of the Owner, or of the handler's own target when there is no Owner.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using OBMETIA.Tools;

namespace DorsaTra
{
    public class cPressureRegulator : INotifyPropertyChanged
    {
        #region variaveis
        /// <summary>
        /// triger o evento em uma interface que pertence a esse objeto
        /// </summary>
        [NonSerialized, SkipProperty]
        private Object Owner;

        protected cPressureSensor _PressureSensor;
        protected float _Setpoint;
        protected bool _ReachSetpoint;
        private float _Tolerance;

        private eConnectionStatus _ConnectionStatus;
        #endregion

        #region Fabrica
        /// <summary>
        /// Starts disconnected, with a new sensor, a tolerance of 0.01 and no Owner; Setpoint and
        /// ReachSetpoint keep their defaults of 0 and false.
        /// </summary>
        public cPressureRegulator()
        {
            _PressureSensor = new cPressureSensor();
            _ConnectionStatus = eConnectionStatus.eDISCONNECTED;
            _Tolerance = 0.01f;

            Owner = null;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so every default is set before Owner is
        /// stored.
        /// </summary>
        public cPressureRegulator(Object Owner)
            : this()
        {
            this.Owner = Owner;
        }
        #endregion
        public virtual cPressureSensor PressureSensor
        {
            get { return _PressureSensor; }
            set
            {
                if (value!=_PressureSensor)
                {
                    _PressureSensor = value;
                    NotifyPropertyChanged("PressureSensor");
                }
            }
        }

        public virtual float Setpoint
        {
            get { return _Setpoint; }
            set
            {
                // Exact float comparison: assigning the current value raises nothing and leaves
                // ReachSetpoint as it is.
                if (value != _Setpoint)
                {
                    _Setpoint = value;
                    NotifyPropertyChanged("Setpoint");
                    // A new setpoint forces ReachSetpoint to true after the Setpoint notification;
                    // this raises ReachSetpoint only if it was false.
                    ReachSetpoint = true;
                }
            }
        }

        public virtual bool ReachSetpoint
        {
            get { return _ReachSetpoint; }
            set
            {
                if (value != _ReachSetpoint)
                {
                    _ReachSetpoint = value;
                    NotifyPropertyChanged("ReachSetpoint");
                }
            }
        }

        /// <summary>
        /// Tolerancia da pressao nominal em porcentagem
        /// </summary>
        public virtual float Tolerance
        {
            get
            {
                return _Tolerance;
            }
            set
            {
                if (value != _Tolerance)
                {
                    _Tolerance = value;
                    NotifyPropertyChanged("Tolerance");
                }
            }
        }

        public virtual eConnectionStatus ConnectionStatus
        {
            get
            {
                return _ConnectionStatus;
            }
            // Only Connect, Disconnect or subclasses change the status; calling Connect twice
            // raises one notification, since the second assignment changes nothing.
            protected set
            {
                if (value!=_ConnectionStatus)
                {
                    _ConnectionStatus = value;
                    NotifyPropertyChanged("ConnectionStatus");
                }
            }
        }



        public virtual void setSerialPort(string comName)
        { 
            
        }

        #region metodos necessarios
        public virtual void Init()
        {
        }

        public virtual bool isActive()
        {
            return true;
        }

        public virtual void Connect()
        {
            ConnectionStatus = eConnectionStatus.eCONNECTED;
        }

        public virtual void Disconnect()
        {
            ConnectionStatus = eConnectionStatus.eDISCONNECTED;
        }

        public virtual void Go()
        {
        }

        public virtual void Stop()
        {

        }

        public virtual void Zero()
        {
        }

        public virtual void Pause()
        {
        }


        #endregion



        /// <summary>
        /// Evento que indica se uma propriedade foi alterada.
        /// </summary>
        [field:NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            // A null name tells listeners that all properties may have changed; handlers run
            // directly on the calling thread, without the Owner marshaling.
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
                    // When an Owner is given it decides marshaling for every handler; otherwise
                    // each handler's target object is checked.
                    if (this.Owner == null)
                        syncInvoke = handler.Target as ISynchronizeInvoke;
                    else
                        syncInvoke = this.Owner as ISynchronizeInvoke;

                    // BeginInvoke queues the call and returns at once, so marshaled handlers may
                    // run after later changes. DynamicInvoke runs a handler synchronously, and an
                    // exception it throws ends the loop before the remaining handlers.
                    if ((syncInvoke != null) && (syncInvoke.InvokeRequired))
                        syncInvoke.BeginInvoke(handler, new object[] { this, new PropertyChangedEventArgs(propertyName) });
                    else
                        handler.DynamicInvoke(new object[] { this, new PropertyChangedEventArgs(propertyName) });
                }
            }
        }
    }
}
