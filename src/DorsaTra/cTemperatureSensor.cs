/*
 * Smooths temperature and raw readings through two cSignalStatistics objects and publishes the
 * results as change-notifying properties for data binding. Each Process call stores the sample,
 * adds it to its statistics, and then copies back the average and a stability flag. Every property
 * setter raises PropertyChanged only when the value actually differs. refresh raises a single
 * event with no name, so bound boxes reread everything.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Tex.MathFunctions;

namespace DorsaTra
{
    public class cTemperatureSensor : INotifyPropertyChanged
    {
        cSignalStatistics _SignalStatistics;
        cSignalStatistics _RawStatistics;
        float _Temperature;
        float _UnfilteredTemperature;
        bool _Stable;
        float _Raw;
        bool _RawStable;
        float _Range;
        eTemperatureUnits _Unit;

        /// <summary>
        /// Both statistics share the same smoothing settings, but the raw one has much wider
        /// stability thresholds (delta 1000 and rate 100, against 10 and 0.01). These values go
        /// through the property setters, which raise no event here because no handler can be
        /// attached yet.
        /// </summary>
        public cTemperatureSensor()
        {
            _Stable = false;
            _Temperature = 0;
            _Raw = 0;
            SignalStatistics = new cSignalStatistics();
            RawStatistics = new cSignalStatistics();
            SignalStatistics.Alpha = 0.5;
            SignalStatistics.Order = 3;
            SignalStatistics.Window = 10;
            SignalStatistics.DeltaToConsiderStable = 10;
            SignalStatistics.RateToConsiderStable = 0.01;
            SignalStatistics.TimeToConsiderStable = 200;
            RawStatistics.Alpha = 0.5;
            RawStatistics.Order = 3;
            RawStatistics.Window = 10;
            RawStatistics.DeltaToConsiderStable = 1000;
            RawStatistics.RateToConsiderStable = 100;
            RawStatistics.TimeToConsiderStable = 200;

        }
        [Category("Estatísticas")]
        [TypeConverterAttribute(typeof(ExpandableObjectConverter))]
        public cSignalStatistics SignalStatistics
        {
            get { return _SignalStatistics; }
            set
            {
                if (value != _SignalStatistics)
                {
                    _SignalStatistics = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [Category("Estatísticas")]
        [TypeConverterAttribute(typeof(ExpandableObjectConverter))]
        public cSignalStatistics RawStatistics
        {
            get { return _RawStatistics; }
            set
            {
                if (value != _RawStatistics)
                {
                    _RawStatistics = value;
                    NotifyPropertyChanged();
                }
            }
        }



        /// <summary>
        /// The setters compare exactly, so any change in a float, however small, raises
        /// PropertyChanged with the property's name supplied by CallerMemberName.
        /// </summary>
        public float Temperature { get { return _Temperature; } protected set { if (value != _Temperature) { _Temperature = value; NotifyPropertyChanged(); } } }
        public float UnfilteredTemperature { get { return _UnfilteredTemperature; } protected set { if (value != _UnfilteredTemperature) { _UnfilteredTemperature = value; NotifyPropertyChanged(); } } }
        public bool Stable { get { return _Stable; } protected set { if (value != _Stable) { _Stable = value; NotifyPropertyChanged(); } } }
        public float Raw { get { return _Raw; } protected set { if (value != _Raw) { _Raw = value; NotifyPropertyChanged(); } } }
        public bool RawStable { get { return _RawStable; } protected set { if (value != _RawStable) { _RawStable = value; NotifyPropertyChanged(); } } }
        public float Range { get { return _Range; } protected set { if (value != _Range) { _Range = value; NotifyPropertyChanged(); } } }
        public eTemperatureUnits Unit { get { return _Unit; } protected set { if (value != _Unit) { _Unit = value; NotifyPropertyChanged(); } } }



        /// <summary>
        /// Add runs before Average is read, so the published Temperature already includes this
        /// sample.
        /// </summary>
        public void ProcessTemperature(float Value)
        {
            UnfilteredTemperature = Value;
            SignalStatistics.Add(Value);
            Temperature = (float)SignalStatistics.Average;
            Stable = SignalStatistics.StableByMaxMinRate;
        }

        /// <summary>
        /// Same sequence, except the sample goes through AddForTest instead of Add.
        /// </summary>
        public void ProcessTemperatureForTest(float Value)
        {
            UnfilteredTemperature = Value;
            SignalStatistics.AddForTest(Value);
            Temperature = (float)SignalStatistics.Average;
            Stable = SignalStatistics.StableByMaxMinRate;
        }

        public void SelectedUnit(eTemperatureUnits value)
        {
            Unit = value;
        }

        public void SetRange(float value)
        {
            Range = value;
        }

        /// <summary>
        /// Raw counterpart of ProcessTemperature; it does not touch UnfilteredTemperature.
        /// </summary>
        public void ProcessRaw(float Value)
        {
            RawStatistics.Add(Value);
            Raw = (float)RawStatistics.Average;
            RawStable = RawStatistics.StableByMaxMinRate;

        }

        /// <summary>
        /// Clears both statistics and sets Stable to false. Temperature, Raw and RawStable keep
        /// their last values until the next sample.
        /// </summary>
        public void ResetStatistics()
        {
            SignalStatistics.Reset();
            RawStatistics.Reset();
            Stable = false;
        }


        #region INotifyPropertyChanged
        /// <summary>
        /// NonSerialized on the backing field keeps subscribers out of any serialization of the
        /// sensor.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// ReadBindings treats the null name as every property, so all boxes bound to this sensor
        /// read their values again.
        /// </summary>
        public void refresh()
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(null));
        }

        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    #endregion
}
