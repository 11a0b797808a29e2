/*
 * A pressure point that adds an error tolerance to the inherited cPressurePoint settings. Change
 * notification uses the inherited NotifyPropertyChanged, and it fires only when the value actually
 * changes. The full constructor forwards every other setting to the base class.
 */
namespace DorsaTra
{
    using System;
    using System.ComponentModel;

    //Representa um ponto de calibração de pressão

    [Serializable]
    public class cCalibrationPressurePoint : cPressurePoint
    {
        /// <summary>
        /// The initializer gives 0, but both constructors overwrite it.
        /// </summary>
        private float _ErrorTolerance = 0;



        [DisplayName("Tolerancia de erro")]
        public float ErrorTolerance
        {
            get { return this._ErrorTolerance; }
            set
            {
                if (value != this._ErrorTolerance)
                {
                    this._ErrorTolerance = value;
                    this.NotifyPropertyChanged("ErrorTolerance");
                }
            }
        }

        //Construtor default
        public cCalibrationPressurePoint()
        {
            // Parameterless construction gives 0.02.
            this._ErrorTolerance = 0.02f;
        }

        public cCalibrationPressurePoint(float PressureSetpoint, bool LocalSensor, bool RemoteSensor, byte Outputs, int Exhaust, double DeltaToConsiderStable, double RateToConsiderStable, UInt32 TimeToConsiderStable, float ErrorTolerance)
            : base(PressureSetpoint, LocalSensor, RemoteSensor, Outputs, Exhaust, DeltaToConsiderStable, RateToConsiderStable, TimeToConsiderStable)
        {
            this._ErrorTolerance = ErrorTolerance;
        }
    }
}
