/*
 * Holds a calibration standard: an identity, dates, a description and a list of points that pair a
 * value with its error, from which it builds a piecewise-linear error curve. Any ListChanged on
 * the points rebuilds the curve. getError reads the curve, or falls back to the single point's
 * error, or to zero when there are no points. Setters raise PropertyChanged only when the value
 * differs. The event and the curve are excluded from binary serialization and restored after it.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using MathNet.Numerics.Interpolation;

namespace DorsaTra
{
    [Serializable]
    public class cStandardCal : INotifyPropertyChanged
    {
        private String _id;
        private BindingList<cCalPoint> _calPoints;
        private DateTime _calDate;
        private DateTime _expDate;
        private String _description;
        
        /// <summary>
        /// Each setter compares before assigning, so setting the same value raises no notification.
        /// </summary>
        public String Id { get { return _id; } set { if (_id != value) { _id = value; NotifyPropertyChanged(); } } }
        public BindingList<cCalPoint> CalPoints { get { return _calPoints; } }
        public DateTime CalDate { get { return _calDate; } set { if (_calDate != value) { _calDate = value; NotifyPropertyChanged(); } } }
        public DateTime ExpirationDate { get { return _expDate; } set { if (_expDate != value) { _expDate = value; NotifyPropertyChanged(); } } }
        public String Description { get { return _description; } set { if (_description != value) { _description = value; NotifyPropertyChanged(); } } }

        /// <summary>
        /// The field target keeps subscribers out of the serialized graph.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Derived from the points, so it is rebuilt rather than stored.
        /// </summary>
        [NonSerialized]
        private LinearSpline _Curve;
        public cStandardCal()
        {
            _calPoints = new BindingList<cCalPoint>();
            _id = "";
            _calPoints.ListChanged += _calPoints_ListChanged;
            _calDate = DateTime.Today;
            _expDate = DateTime.Today;
            _description = "";
            // With the list still empty this leaves the curve null.
            updateCompensationCurve();
        }
        /// <summary>
        /// Deserialization skips the constructor: the list handler and the curve are restored here.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _calPoints.ListChanged += _calPoints_ListChanged;
            updateCompensationCurve();
        }
        private void _calPoints_ListChanged(object sender, ListChangedEventArgs e)
        {
            updateCompensationCurve();
        }
        private void updateCompensationCurve()
        {
            // A spline needs at least two points; Value is the x axis and Error the y axis.
            if(_calPoints.Count >= 2)
            {
                double[] values = new double[_calPoints.Count];
                double[] errors = new double[_calPoints.Count];
                int i = 0;
                foreach(cCalPoint p in _calPoints)
                {
                    values[i] = p.Value;
                    errors[i] = p.Error;
                    i++;
                }
                _Curve = LinearSpline.Interpolate(values, errors);
            }
            else
            {
                _Curve = null;
            }
        }
        public Double getError(Double value)
        {
            if (_Curve != null)
            {
                return _Curve.Interpolate(value);
            }
            else
            {
                // One point gives a constant error everywhere; no points give zero.
                if (_calPoints.Count == 1)
                {
                    return _calPoints[0].Error;
                }
                else
                {
                    return 0;
                }
            }
        }
        public void refresh()
        {
            // A null property name tells listeners that every property may have changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters pass no argument.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
