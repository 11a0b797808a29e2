/*
 * Defines a digital I/O device with change-notifying properties and virtual operations whose base
 * versions do almost nothing: Connect and Disconnect only set ConnectionStatus, isConnected and
 * isActive return false, Error returns true, and getOutputsState returns 0. Property setters raise
 * PropertyChanged only when the value actually changes. NotifyPropertyChanged passes each handler
 * to the thread of a synchronizing object whenever that object requires it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTra
{
    /// <summary>Base class for digital I/O</summary>
    public class cDigitalIO : INotifyPropertyChanged
    {
        /// <summary>
        /// Optional synchronizing object; when set, it is used for every handler in place of each
        /// handler's own target.
        /// </summary>
        [NonSerialized]
        [OBMETIA.Tools.SkipProperty]
        private Object Owner;

        protected eConnectionStatus  _ConnectionStatus;
        protected ushort                         _Output;
        protected eConnectionType        _ConnectionType;
        protected string                      _SerialPort;

        [DisplayName("Conexão")]
         public eConnectionStatus ConnectionStatus
        {
            get { return _ConnectionStatus; }
            protected set
            {
                if (value != _ConnectionStatus)
                {
                    _ConnectionStatus = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [DisplayName("Saídas digitais")]
        public virtual ushort Output
        {
            get { return _Output; }
            set
            {
                if (value != _Output)
                {
                    _Output = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [DisplayName("Tipo de conexão")]
         public eConnectionType ConnectionType
        {
            get { return _ConnectionType;  }
            protected set
            {
                if (value != _ConnectionType)
                {
                    _ConnectionType = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [DisplayName("Porta Serial")]
        public virtual string SerialPort
        {
            get { return _SerialPort; }
            set
            {
                if (value != _SerialPort)
                {
                    _SerialPort = value;
                    NotifyPropertyChanged();
                }
            }
        }


        /// <summary>
        /// New instances start disconnected, with a serial connection type and no owner.
        /// </summary>
        public cDigitalIO()
        {
            this._ConnectionStatus = eConnectionStatus.eDISCONNECTED;
            this._ConnectionType = eConnectionType.eSerial;
            Owner = null;
        }
        public cDigitalIO(Object Owner) : this()
        {
            this.Owner = Owner;
        }

        public virtual void Init() { }

        public virtual void Connect()
        {
            this.ConnectionStatus = eConnectionStatus.eCONNECTED;
        }

        /// <summary>
        /// Returns false even after Connect has set ConnectionStatus to connected; derived classes
        /// supply the real check.
        /// </summary>
        public virtual bool isConnected()
        {
            return false;
        }

        public virtual void Disconnect()
        {
            this.ConnectionStatus = eConnectionStatus.eDISCONNECTED;
        }

        public virtual bool Error()
        {
            return true;
        }

        public virtual bool isActive()
        {
            return false;
        }

        public virtual void setOutput(ushort value) { }

        public virtual void setOutput(int output, bool active) { }

        public virtual ushort getOutputsState() { return 0; }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// A null property name tells bound listeners that all properties changed. Unlike
        /// NotifyPropertyChanged, this calls handlers directly on the current thread.
        /// </summary>
        public void refresh()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {

                // Handlers run one by one so each can be marshaled on its own. If the syncer
                // reports InvokeRequired, BeginInvoke queues the call and this method returns
                // without waiting; otherwise DynamicInvoke runs it at once on the calling thread.
                foreach (Delegate d in eventHandler?.GetInvocationList())
                {
                    ISynchronizeInvoke syncer;
                    if (Owner == null)
                        syncer = d.Target as ISynchronizeInvoke;
                        else
                        syncer = Owner as ISynchronizeInvoke;

                    if (syncer != null && syncer.InvokeRequired)
                    {
                        syncer.BeginInvoke(d, new object[] { this, new PropertyChangedEventArgs(propertyName) });
                    }
                    else d.DynamicInvoke(this, new PropertyChangedEventArgs(propertyName));

                }
            }
        }
    }
}
