/*
 * Holds a sensor's cold and hot capture points and its two compensation coefficients. Each is a
 * property whose setter raises PropertyChanged only when the value really changes.
 * cThermalCompensation.calcCoefs reads the six capture values and writes coefA and coefB back
 * through these setters, so bound views refresh with the new coefficients.
 */
using System;
using System.ComponentModel;

namespace DorsaTra
{
	/// <summary>
	/// Compensação térmica de um sensor: os pontos capturados a frio e a quente e os coeficientes
	/// enviados ao REPiTEXNet. Saved with the sensor properties (XML), so public and with a
	/// parameterless constructor; the event is not serialized.
	/// </summary>
	[Serializable]
	public class cThermalCompensationProperties : INotifyPropertyChanged
	{
		protected double _TCold;
		protected double _THot;
		protected double _ZeroCold;
		protected double _ZeroHot;
		protected double _SpanCold;
		protected double _SpanHot;
		protected double _coefA;
		protected double _coefB;

		[DisplayName("Temperatura fria")]
		public double TCold
		{
			get { return _TCold; }
			set
			{
				// Setting a value the property already holds raises nothing, so a bound control
				// that writes the same value back does not start a loop.
				if (value != _TCold)
				{
					_TCold = value;
					// The string must match the property name exactly or listeners will not
					// refresh; the same holds in every setter below.
					NotifyPropertyChanged("TCold");
				}
			}
		}

		[DisplayName("Temperatura quente")]
		public double THot
		{
			get { return _THot; }
			set
			{
				if (value != _THot)
				{
					_THot = value;
					NotifyPropertyChanged("THot");
				}
			}
		}

		[DisplayName("Zero a frio")]
		public double ZeroCold
		{
			get { return _ZeroCold; }
			set
			{
				if (value != _ZeroCold)
				{
					_ZeroCold = value;
					NotifyPropertyChanged("ZeroCold");
				}
			}
		}

		[DisplayName("Zero a quente")]
		public double ZeroHot
		{
			get { return _ZeroHot; }
			set
			{
				if (value != _ZeroHot)
				{
					_ZeroHot = value;
					NotifyPropertyChanged("ZeroHot");
				}
			}
		}

		[DisplayName("Span a frio")]
		public double SpanCold
		{
			get { return _SpanCold; }
			set
			{
				if (value != _SpanCold)
				{
					_SpanCold = value;
					NotifyPropertyChanged("SpanCold");
				}
			}
		}

		[DisplayName("Span a quente")]
		public double SpanHot
		{
			get { return _SpanHot; }
			set
			{
				if (value != _SpanHot)
				{
					_SpanHot = value;
					NotifyPropertyChanged("SpanHot");
				}
			}
		}

		[DisplayName("Coeficiente A")]
		public double coefA
		{
			get { return _coefA; }
			set
			{
				if (value != _coefA)
				{
					_coefA = value;
					NotifyPropertyChanged("coefA");
				}
			}
		}

		[DisplayName("Coeficiente B")]
		public double coefB
		{
			get { return _coefB; }
			set
			{
				if (value != _coefB)
				{
					_coefB = value;
					NotifyPropertyChanged("coefB");
				}
			}
		}

		/// <summary>
		/// The field: target puts NonSerialized on the event's delegate field, so serializing this
		/// class does not try to save the subscribers.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			// The local copy keeps the null check and the call on the same delegate, even if the
			// last handler unsubscribes in between.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
