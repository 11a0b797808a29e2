/*
 * Holds three settings as bindable properties (a pressure unit, observation text and a selected
 * digital output), each raising PropertyChanged only when its value actually changes.
 * NotifyPropertyChanged delivers each change to every subscriber in turn, marshaling through
 * Owner, or else through the subscriber's own target, when that object reports it is on another
 * thread. The constructor taking a cREPiTEXNetProperties fills matching properties by reflection.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LandaTra;
using System.Windows.Forms;
using OBMETIA.Tools;

namespace DorsaTra
{
    [Serializable]
    public class cDorsaTraParameters : INotifyPropertyChanged
    {
	/// <summary>
	/// Optional object that decides the thread for change notifications; it is not serialized, so a
	/// deserialized copy has Owner null and falls back to each subscriber's own target.
	/// </summary>
	[NonSerialized, SkipProperty]
	public object Owner;

        protected ePressureUnits _PressureUnit;
        protected String _Observations;
        protected int _SelectedDigitalIO;

        [DisplayName("Unidade de pressão")]
        public ePressureUnits PressureUnit
        {
            get
            {
                return _PressureUnit;
            }
            set
            {
                // Equal values are ignored, so assigning the current unit raises no event.
                if (value != PressureUnit)
                {
                    _PressureUnit = value;
                    NotifyPropertyChanged("PressureUnit");
                }
            }
        }
        [DisplayName("Observações")]
        public String Observations
        {
            get
            {
                return _Observations;
            }
            set
            {
                // String == compares contents, so assigning equal text raises nothing, while null
                // and an empty string count as different values.
                if (value != _Observations)
                {
                    _Observations = value;
                    NotifyPropertyChanged("Observations");
                }
            }
        }

        [DisplayName("Saídas digitais")]
        public int SelectedDigitalIO
        {
            get
            {
                return _SelectedDigitalIO;
            }
            set
            {
                if (value != _SelectedDigitalIO)
                {
                    _SelectedDigitalIO = value;
                    NotifyPropertyChanged("SelectedDigitalIO");
                }
            }
        }

        //########################################  data binding support ####################################
        [field: NonSerialized] 
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised directly on the calling thread, without the Owner marshaling that
        /// NotifyPropertyChanged applies.
        /// </summary>
        public void refresh()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(null));     // refresh all
            }
        }
        
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // Sometimes the event handler store executable event data invocation objects
				// beyond the last event invocation. Here we will call those missinformed event
				// invocations safelly, by only invoking event handlers that are not null
				// (stil not empty, but exists). This way a nullreference exception could be avoided.
				foreach( Delegate d in handler.GetInvocationList() )
				{
					System.ComponentModel.ISynchronizeInvoke syncer;
					// Owner, when set, decides the thread for every subscriber; otherwise each
					// delegate's own target is checked, and a static handler (null target) is
					// always called directly.
					if( Owner == null )
					{
						syncer = d.Target as System.ComponentModel.ISynchronizeInvoke;
					}
					else
					{
						syncer = Owner as System.ComponentModel.ISynchronizeInvoke;
					}
					if( syncer != null && syncer.InvokeRequired )
					{
						// BeginInvoke queues the call on the syncer's thread and returns at once,
						// so the handler runs later, after the setter has finished.
						syncer.BeginInvoke( d, new Object[]{ this, new PropertyChangedEventArgs( propertyName ) } );
					}
					else
					{
						// DynamicInvoke runs the handler now on this thread; an exception it
						// throws comes back wrapped in a TargetInvocationException.
						d.DynamicInvoke( new Object[]{ this, new PropertyChangedEventArgs( propertyName ) } );
					}
				}
            }
        }


        //#####################################################################################################
        public cDorsaTraParameters() : base()
        {
			// Default unit is kPa; the copying constructor may still overwrite it.
			_PressureUnit = ePressureUnits.ePUNIT_KPA;
        }

        public cDorsaTraParameters(Object Owner) : this()
        {
			this.Owner = Owner;
        }

        /// <summary>
        /// Copies the properties that cREPiTEXNetProperties shares with this class (same name and
        /// type); the others keep their defaults.
        /// </summary>
        public cDorsaTraParameters(cREPiTEXNetProperties Source) : this()
        {
            Owner = null;
            //instala todos os parametros que forem comuns
            PropertyDescriptorCollection collection = TypeDescriptor.GetProperties(typeof(cREPiTEXNetProperties));
            PropertyDescriptorCollection own = TypeDescriptor.GetProperties(typeof(cDorsaTraParameters));
            for (int idx = 0; idx < collection.Count; idx++)
            {
                // Find with ignoreCase false needs an exact name match, and the type check skips
                // same-named properties of another type. SetValue goes through the setters, but no
                // handler can be attached to a new object yet, so nothing is raised.
                PropertyDescriptor target = own.Find(collection[idx].Name, false);
                if (target != null && target.PropertyType == collection[idx].PropertyType)
                    target.SetValue(this, collection[idx].GetValue(Source));
            }
        }

    }
}
