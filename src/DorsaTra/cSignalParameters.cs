/*
 * Holds the tuning values for a signal filter and stability test: moving-average window, EMA alpha
 * and order, and the delta, rate and time limits. PropertyChanged is raised after each set.
 * NotifyPropertyChanged delivers each handler on the thread of Owner, or of the handler's own
 * target when Owner is null, if that object implements ISynchronizeInvoke and requires an invoke.
 * Otherwise the handler runs on the calling thread.
 */
using System;
using System.ComponentModel;

namespace DorsaTra
{
    public class cSignalParameters : INotifyPropertyChanged
    {
        /// <summary>
        /// Keeps the event's handler list out of serialized data.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When set, notifications are marshalled to this object's thread instead of each handler's
        /// target. Owner is not serialized.
        /// </summary>
        [NonSerialized]
        [OBMETIA.Tools.SkipProperty]
        public Object Owner;

        //Number of samples
        protected uint _samplingWindow;
        //Filter alpha
        protected double _alpha;
        //Filter order
        protected uint _order;
        //Max diff between max and min in window
        protected double _deltaConsideredStable;
        //Max rate to consider stable
        protected double _rateConsideredStable;
        //Time to consider stable
        protected uint _timeToConsiderStable;

        public cSignalParameters() { }

        public cSignalParameters(Object Owner)
            : this()
        {
            this.Owner = Owner;
        }
     
        [Description("Numero de amostras da média móvel"), DisplayName("Número de amostras"), Category("Configurações")]
        public virtual uint Window { 
            get
            {
                return _samplingWindow; ;
            }
            set
            {
                _samplingWindow = value;
                NotifyPropertyChanged("Window");
            }
        }

        [Description("Valor ALPHA do filtro EMA"), DisplayName("Alpha"), Category("Configurações")]
        public virtual double Alpha {
            get
            {
                return _alpha;
            }
            set
            {
                // Accepts only values strictly between 0 and 1, otherwise the old value stays.
                // PropertyChanged is raised either way, so a value of 1.0 is ignored but still
                // notified.
                if (value < 1.0f && value > 0)
                {
                    _alpha = value;
                }
                NotifyPropertyChanged("Alpha");
            }
        }

        [Description("Valor ORDER do filtro EMA"), DisplayName("Order"), Category("Configurações")]
        public virtual uint Order {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
                NotifyPropertyChanged("Order");
            }
        }

        [Description("Diferença máxima ente máximo e mínimo pra considerar como estável"), DisplayName("Delta estável"), Category("Configurações")]
        public virtual double DeltaToConsiderStable {
            get
            {
                return _deltaConsideredStable;
            }
            set
            {
                _deltaConsideredStable = value;
                NotifyPropertyChanged("DeltaToConsiderStable");
            }
        }

        [Description("Taxa de variação considerar como estável"), DisplayName("Taxa estável"), Category("Configurações")]
        public virtual double RateToConsiderStable {
            get
            {
                return _rateConsideredStable;
            }
            set
            {
                _rateConsideredStable = value;
                NotifyPropertyChanged("RateToConsiderStable");
            }
        }

        [Description("Tempo para considerar o valor estável após atender os critérios de detla e taxa máxima"), DisplayName("Tempo de estabilização"), Category("Configurações")]
        public virtual uint TimeToConsiderStable { 
            get
            {
                return _timeToConsiderStable; 
            }
            set
            {
                _timeToConsiderStable = value;
                NotifyPropertyChanged("TimeToConsiderStable");
            }
        }

        /// <summary>
        /// A null property name tells listeners that all properties changed. Handlers run directly
        /// on the calling thread, unlike in NotifyPropertyChanged.
        /// </summary>
        public void refresh()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }

        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            // The delegate is copied so that a handler removed on another thread during the loop
            // cannot make it null.
            var eh = PropertyChanged;
            if (eh != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                foreach (var d in eh.GetInvocationList())
                {

                    System.ComponentModel.ISynchronizeInvoke syncer;
                    if (Owner == null)
                        syncer = d.Target as System.ComponentModel.ISynchronizeInvoke;
                    else
                        syncer = Owner as System.ComponentModel.ISynchronizeInvoke;

                    // BeginInvoke queues the call and returns without waiting, while DynamicInvoke
                    // runs the handler immediately on this thread.
                    if ((syncer != null) && (syncer.InvokeRequired))
                    {
                        syncer.BeginInvoke(d, new object[] { this, e });
                    }
                    else
                    {
                        d.DynamicInvoke(this, e);
                    }
                }
            }
        }

    } 
}
