/*
 * A serializable value and error pair for data binding. Each setter raises PropertyChanged even
 * when the value is the same. The event's backing field is NonSerialized, so subscribers are not
 * serialized. refresh raises the event with a null name, which bindings read as every property
 * having changed.
 */
namespace DorsaTra
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    [Serializable]
    public class cCalPoint : INotifyPropertyChanged
    {
        private double _value;
        private double _error;

        public double Value
        {
            get { return this._value; }
            set { this._value = value; this.NotifyPropertyChanged("Value"); }
        }

        public double Error
        {
            get { return this._error; }
            set { this._error = value; this.NotifyPropertyChanged("Error"); }
        }

        /// <summary>
        /// "field:" applies the attribute to the event's compiler-generated delegate field.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public void refresh()
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// CallerMemberName fills in the caller's name only when no argument is given; the setters
        /// pass names explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
