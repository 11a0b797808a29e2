/*
 * Collects numbered pressure and temperature samples for one run. start clears the list, stamps
 * StartTime and opens the run; add appends a sample only while the run is open; end stamps EndTime
 * and closes it. Calls to add outside a start/end pair are dropped.
 */
using DorsaTra.Models;
using System;
using System.Collections.Generic;
using LandaTra;

namespace DorsaTra
{
    public class cSampler
    {
        SafeBindingList<SampleModel> _samples;
        DateTime _startTime;
        DateTime _endTime;
        int _sampleCount;
        bool _running;
        int _id;

        public int Id { get { return _id; } set { _id = value; } }
        /// <summary>
        /// The setter does not replace the field; it passes the held list to value.CopyTo.
        /// </summary>
        public SafeBindingList<SampleModel> Samples { get { return _samples; } set { value.CopyTo(_samples); } }
        public bool isRunning { get { return _running; } set { _running = value; } }
        public DateTime StartTime { get { return _startTime; } set { _startTime = value; } }
        public DateTime EndTime { get { return _endTime; } set { _endTime = value; } }



        public cSampler()
        {
            _running = false;
            _sampleCount = 0;
            _samples = new SafeBindingList<SampleModel>();
        }

        public void start(int id)
        {
            _id = id;
            _startTime = DateTime.Now;
            _samples.Clear();
            _sampleCount = 0;
            _running = true;
        }

        public void add(double pressure, ePressureUnits unit, double temperature, double timming)
        {
            // Numbering begins at 1, because the counter is incremented before use and start
            // resets it to 0.
            if (_running)
                _samples.Add(new SampleModel(++_sampleCount, DateTime.Now, pressure, unit, temperature, timming));
        }

        public void end()
        {
            if (_running)
            {
                _endTime = DateTime.Now;
                _running = false;
            }
        }
    }
}
