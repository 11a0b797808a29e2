using System;

namespace DorsaTra.Models
{
    /// <summary>
    /// One sample of a cSampler: its number, when it was taken, the pressure in Unit, the
    /// temperature and Timming, the ms since the run started. Public settable properties and a
    /// parameterless constructor let it be saved in config.xml.
    /// </summary>
    public class SampleModel
    {
        public int Id { get; set; }
        public DateTime Time { get; set; }
        public double Pressure { get; set; }
        public ePressureUnits Unit { get; set; }
        public double Temperature { get; set; }
        public double Timming { get; set; }

        public SampleModel()
        {
        }

        public SampleModel(int id, DateTime time, double pressure, ePressureUnits unit, double temperature, double timming)
        {
            Id = id;
            Time = time;
            Pressure = pressure;
            Unit = unit;
            Temperature = temperature;
            Timming = timming;
        }
    }
}
