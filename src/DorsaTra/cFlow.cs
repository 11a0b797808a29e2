using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorsaTra
{
    /// <summary>Flow storage class</summary>
    [Serializable()]
    public class cFlow : INotifyPropertyChanged
    {
        /// <summary>
        /// Indexed by eFlowUnit and kept in the same order as Names. Each entry is how many of that
        /// unit equal one ccm, with ccm as the base.
        /// </summary>
        private static double[] Factors = new double[] { 1, 1.0/1000, 60, 60.0/1000 };
        public static string[] Names =   new string[] { "ccm", "lpm", "cch", "lph" };


        eFlowUnit _FlowUnit;
        double _Flow;

        /// <summary>Flow</summary>
        public double Flow
        {
            get { return _Flow; }
            set
            {
                if (_Flow != value)
                {
                    _Flow = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public eFlowUnit Unit
        {
            get { return _FlowUnit; }
            set
            {
                if (_FlowUnit != value)
                {
                    _FlowUnit = value;
                    NotifyPropertyChanged();
                }
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>Converts flow value from one unit to another</summary>
        /// <param name="value">Flow in <paramref name="FromUnit"/> units</param>
        /// <param name="FromUnit"><paramref name="value"/> unit</param>
        /// <param name="ToUnit">Converted flow unit</param>
        /// <returns>Flow in <paramref name="ToUnit"/> units</returns>
        public static double Convert(double value, eFlowUnit FromUnit, eFlowUnit ToUnit)
        {
            // Divide to get ccm, then multiply into the target unit. Example: 2 lpm to cch: 2 /
            // 0.001 = 2000 ccm, and 2000 * 60 = 120000 cch.
            return (value / Factors[(int)FromUnit]) * Factors[(int)ToUnit];
        }

        /// <summary>Converts flow to another units</summary>
        /// <param name="ToUnit">Flow unit to convert to</param>
        /// <returns>converted value</returns>
        public double Convert(eFlowUnit ToUnit)
        {
            // Same scaling as the static Convert, starting from this instance's own unit.
            return (this._Flow / Factors[(int)_FlowUnit]) * Factors[(int)ToUnit];
        }
    }
}
