/*
 * Smooths a stream of samples with a cascade of exponential filter stages. It then keeps a sliding
 * window of the filtered values, from which it derives a running mean, variance, min, max, a rate
 * from a line fit of the mean over time, and a stability flag. Each Add runs the whole pipeline in
 * this order: filter, window update with incremental mean and sums, min/max scan, rate fit,
 * stability timer. The properties return what the last Add stored, except Variance and
 * StandardDeviation, which are computed from the running sums when read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;

namespace DorsaTra
{
    public class cSignalStatistics : cSignalParameters
    {
        private double _valueWithoutFilter;
        private double _average;
        private double _value;
        /// <summary>
        /// One running state per filter stage; its length equals Order.
        /// </summary>
        private double[] _filterStack;
        private List<double> _sampleList;
        /// <summary>
        /// True until the first Add after construction, Reset or an Order change; makes Add seed
        /// every stage with the raw value and restart the rate clock.
        /// </summary>
        private bool _firstSample;
        private double _max;
        private double _min;
        /// <summary>
        /// _N, _SumX and _SumX2 are the count, sum and sum of squares of the values in _sampleList,
        /// kept in step by addToVariance and removeFromVariance.
        /// </summary>
        private double _N;
        private double _SumX;
        private double _SumX2;
        private System.Diagnostics.Stopwatch SignalRateTimer = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Window of (mean, seconds on the rate clock) pairs that feeds the Rate fit.
        /// </summary>
        private List<cSignalPoint> _signalPoints;
        /// <summary>
        /// Restarted whenever the window is too wide or moving too fast, so its elapsed time is how
        /// long the signal has stayed quiet.
        /// </summary>
        private System.Diagnostics.Stopwatch _stabilityTimer = new System.Diagnostics.Stopwatch();
        private bool _stableByMaxMinRate;

        [Description("Valor médio após filtro"), DisplayName("Valor médio filtrado"), Category("Valores")]
        public double Average { get { return _average; } }
        [Description("Valor após filtro EMA"), DisplayName("Valor filtrado"), Category("Valores")]
        public double FilteredValue { get { return _value; } }
        [Description("Valor sem filtro"), DisplayName("Valor sem filtro"), Category("Valores")]
        public double UnfilteredValue { get { return _valueWithoutFilter; } }
        [Description("Valor estável"), DisplayName("Valor estável"), Category("Valores")]
        public bool StableByMaxMinRate { get { return _stableByMaxMinRate; } }

        [Description("Variância"), DisplayName("Variância"), Category("Estatísticas")]
        public double Variance { get { return getVariance(); } }
        [Description("Desvio padrão"), DisplayName("Desvio padrão"), Category("Estatísticas")]
        public double StandardDeviation { get { return getStdDeviation(); } }
        [Description("Valor máximo"), DisplayName("Valor máximo"), Category("Estatísticas")]
        public double Max { get { return _max; } }
        [Description("Valor mínimo"), DisplayName("Valor mínimo"), Category("Estatísticas")]
        public double Min { get { return _min; } }
        [Description("Delta"), DisplayName("Delta"), Category("Estatísticas")]
        public double Delta { get { return _max - _min; } }
        [Description("Taxa de variação por segundo"), DisplayName("Taxa de variação"), Category("Estatísticas")]
        public double Rate { get; private set; }

        
        [Description("Valor ORDER do filtro EMA"), DisplayName("Order"), Category("Configurações")]
        public override uint Order
        {
            get{return _order;}
            // The new stack holds zeros, so _firstSample is set to make the next Add seed every
            // stage instead of filtering from zero.
            set
            {
                _order = value;
                _filterStack = new double[_order];
                _firstSample = true;
                NotifyPropertyChanged("Order");
            }
        }
        /// <summary>
        /// Defaults: window of 3 samples, alpha 0.7, three filter stages, stable after 1000 ms
        /// within a delta and rate of 1.
        /// </summary>
        public cSignalStatistics()
        {
            _average = 0;
            _samplingWindow = 3;
            _alpha = 0.7;
            _order = 3;
            _value = 0;
            _filterStack = new double[_order];
            _sampleList = new List<double>();
            _firstSample = true;
            _N = 0;
            _SumX = 0;
            _SumX2 = 0;
            _max = 0;
            _min = 0;
            _signalPoints = new List<cSignalPoint>();
            _stabilityTimer.Restart();
            _timeToConsiderStable = 1000;
            _rateConsideredStable = 1;
            _deltaConsideredStable = 1;
            _stableByMaxMinRate = false;
        }
        public cSignalStatistics(uint Window, double Alpha, uint Order)
        {
            _average = 0;
            _samplingWindow = Window;
            _alpha = Alpha;
            _order = Order;
            _value = 0;
            _filterStack = new double[_order];
            _sampleList = new List<double>();
            _firstSample = true;
            _N = 0;
            _SumX = 0;
            _SumX2 = 0;
            _max = 0;
            _min = 0;
            _signalPoints = new List<cSignalPoint>();
            _stabilityTimer.Restart();
            _timeToConsiderStable = 1000;
            _rateConsideredStable = 1;
            _deltaConsideredStable = 1;
            _stableByMaxMinRate = false;
        }
        /// <summary>
        /// Clears every statistic and sets _firstSample, so the next Add reseeds the filter and
        /// restarts the rate clock; Rate keeps its last value until then.
        /// </summary>
        public void Reset()
        {
            _average = 0;
            _value = 0;
            _filterStack = new double[_order];
            _sampleList.Clear();
            _firstSample = true;
            _N = 0;
            _SumX = 0;
            _SumX2 = 0;
            _max = 0;
            _min = 0;
            _stabilityTimer.Restart();
            _signalPoints.Clear();
            _stableByMaxMinRate = false;
        }
        public void Add(double value)
        {
            _valueWithoutFilter = value;
            // Seeding all stages with the first value avoids a slow climb from zero.
            if(_firstSample)
            {
                for(int i = 0; i < _filterStack.Count(); i++)
                {
                    _filterStack[i] = value;
                }
            }
            else
            {
                // Each stage smooths the output of the previous one, so value leaves the loop as
                // the last stage's output; with alpha 0.7, a stage at 10 given 20 becomes
                // 10*0.7+20*0.3 = 13.
                for (int i = 0; i < _filterStack.Count(); i++)
                {
                    _filterStack[i] = _filterStack[i] * _alpha + value * (1 - _alpha);
                    value = _filterStack[i];
                }
            }
            _value = value;
            double RemovedSample = 0;
            int n = 0;
            // Runs twice so that, after the window is shrunk, the list loses up to two entries per
            // call while gaining one, and so converges to the new size.
            for (int i = 0; i < 2; i++)
            {
                if (_sampleList.Count >= _samplingWindow)
                {
                    n = (int)_sampleList.Count;
                    RemovedSample = _sampleList[0];
                    _sampleList.RemoveAt(0);
                    removeFromVariance(RemovedSample);
                    // Takes the oldest value out of the mean of n values: mean 4 of 2,4,6 minus
                    // 2/3 gives 3.333, times 3/2 gives 5, the mean of 4 and 6.
                    _average -= (RemovedSample / n);
                    if (n > 1)
                    {
                        _average *= (double)((double)n / (double)(n - 1));
                    }
                    else
                    {
                        // With n equal to 1 the list is now empty, so the mean restarts at zero.
                        _average = 0;
                    }
                }
            }
            n = (int)_sampleList.Count;
            _sampleList.Add(value);
            addToVariance(value);
            // Folds the new value into the mean of n values: mean 5 of two values plus 8 gives
            // 5*2/3+8/3 = 6.
            _average = _average * (double)((double)n / (double)(n + 1)) + value / (double)(n + 1);

            // Rescanned on every call because removing the oldest value may remove the current
            // extreme.
            _max = _sampleList[0];
            _min = _sampleList[0];
            foreach (double v in _sampleList)
            {
                if (v > _max)
                {
                    _max = v;
                }
                if (v < _min)
                {
                    _min = v;
                }
            }

            // The rate clock starts at the first sample, so time stamps count seconds since then.
            if (_firstSample)
            {
                SignalRateTimer.Restart();
                _signalPoints.Clear();
            }
            for (int i = 0; i < 2; i++)
            {
                if (_signalPoints.Count >= _samplingWindow)
                {
                    _signalPoints.RemoveAt(0);
                }
            }
            // The window stores the filtered mean, not the raw value, so Rate follows the smoothed
            // signal.
            _signalPoints.Add(new cSignalPoint { value = _average, timeStamp = (SignalRateTimer.ElapsedMilliseconds / 1000.0) });
            // Times are shifted so the oldest point sits at zero before the fit.
            double firstStamp = _signalPoints[0].timeStamp;
            cLinearRegression LineFit = new cLinearRegression();
            LineFit.Clear();
            foreach (cSignalPoint s in _signalPoints)
            {
                LineFit.Add(s.timeStamp - firstStamp, s.value);
            }
            LineFit.calcCoeficients();
            // Rate takes the fit's Alpha coefficient, recomputed from the whole point window on
            // every Add.
            Rate = LineFit.Alpha;

            // Either a spread wider than the allowed delta or a rate faster than the allowed rate
            // restarts the quiet period; both limits are compared by absolute value.
            if(Math.Abs(Max-Min) > Math.Abs(_deltaConsideredStable))
            {
                _stabilityTimer.Restart();
            }
            if(Math.Abs(Rate) > Math.Abs(_rateConsideredStable))
            {
                _stabilityTimer.Restart();
            }
            // _timeToConsiderStable is in milliseconds; the flag drops back to false as soon as
            // the timer is restarted.
            if(_stabilityTimer.ElapsedMilliseconds >= _timeToConsiderStable )
            {
                _stableByMaxMinRate = true;
            }
            else
            {
                _stableByMaxMinRate = false;
            }


            // Cleared only here, at the end, so both earlier _firstSample checks in the same call
            // see the first sample.
            _firstSample = false;
        }
        private void addToVariance(double x)
        {
            _N++;
            _SumX += x;
            _SumX2 += x * x;
        }
        private void removeFromVariance(double x)
        {
            _N--;
            _SumX -= x;
            _SumX2 -= x * x;
        }
        /// <summary>
        /// Sample variance from the running sums: for 2,4,6, SumX is 12 and SumX2 is 56, so
        /// (56-144/3)/2 = 4.
        /// </summary>
        private double getVariance()
        {
            return (_SumX2 - _SumX * _SumX / _N) / (double)(_N - 1);
        }
        private double getStdDeviation()
        {
            return Math.Sqrt(getVariance());
        }
        /// <summary>
        /// Sets the outputs straight to value and marks the signal stable, leaving the filter,
        /// window, sums and Rate as they were.
        /// </summary>
        public void AddForTest(double value)
        {
            _valueWithoutFilter = value;
            _value = value;
            _average = value;
            _stableByMaxMinRate = true;
        }

        /// <summary>
        /// One mean value with its time in seconds for the rate fit.
        /// </summary>
        private class cSignalPoint
        {
            public double value { get; set; }
            public double timeStamp { get; set; }
        }
    }
}
