/*
 * Presents a cREPiTEXNet device as a cPressureRegulator, so code written against the regulator
 * base can drive it. Commands, setpoint, sensor and connection status pass straight through to the
 * device, and the device's property change events are re-raised from the adapter. ReachSetpoint is
 * computed locally from a band around the setpoint.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace DorsaTra
{
    class cREPiTexNetAdapter : cPressureRegulator
    {
        const float REGULATOR_TOLERANCE = 0.01f;
        const float MAX_REGULATOR_TOLERANCE = 0.01f;
        const float MIN_REGULATOR_TOLERANCE = 0.01f;


        cREPiTEXNet REPiTexNet;

        public cREPiTexNetAdapter(cREPiTEXNet REPiTexNet)
        {
            this.REPiTexNet = REPiTexNet;
            // Subscribes at construction so the device's changes reach the adapter's own
            // subscribers; the finalizer removes the handler.
            REPiTexNet.PropertyChanged += REPiTexNet_PropertyChanged;
        }

        ~cREPiTexNetAdapter()
        {
            REPiTexNet.PropertyChanged -= REPiTexNet_PropertyChanged;
        }

        private void REPiTexNet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null args object is passed on as a null name, which binding treats as every
            // property having changed.
            if (e != null)
                NotifyPropertyChanged(e.PropertyName);
            else
                NotifyPropertyChanged(null);
        }

        public override cPressureSensor PressureSensor
        {
            get
            {
                return REPiTexNet.Sensor;
            }
            // Assignments are ignored; the sensor is always the device's.
            set { }
        }

        public override float Setpoint
        {
            get
            {
                return REPiTexNet.Setpoint;
            }
            set
            {
                // Only a different value is sent: setSetpoint is called first, then the device's
                // Setpoint property is updated.
                if (value != REPiTexNet.Setpoint)
                {
                    REPiTexNet.setSetpoint(value);
                    REPiTexNet.Setpoint = value;
                }
            }
        }

        public override eConnectionStatus ConnectionStatus
        {
            get
            {
                return REPiTexNet.ConnectionStatus;
            }
            // Ignored; status is always read from the device.
            protected set { }
        }


        public override void Init()
        {
            base.Init();
        }

        public override void setSerialPort(string comName)
        {
            REPiTexNet.SerialPort = comName;
        }

        public override bool isActive()
        {
            return REPiTexNet.isActive();
        }

        public override void Connect()
        {
            REPiTexNet.Connect();
        }

        public override void Disconnect()
        {
            REPiTexNet.Disconnect();
        }

        public override void Go()
        {
            REPiTexNet.regulatorRun();
        }

        public override void Stop()
        {
            REPiTexNet.regulatorStop();
        }

        public override void Zero()
        {
            REPiTexNet.regulatorZero();
        }

        public override void Pause()
        {
            REPiTexNet.regulatorPause();
        }

        public override bool ReachSetpoint
        {
            get
            {
                return checkRgulatorLimits();
            }
            // Assignments are ignored; the value is recomputed on every read.
            set
            {
            }
        }


        private float regulatorHighLimit()
        {
            // Example: Setpoint 500, Tolerance 0.05, Range 1000 gives 25, which exceeds 0.01 ×
            // 1000 = 10 and is clipped to 10, so the band runs from 490 to 510.
            float tolerance = this.Setpoint * this.Tolerance;

            if (tolerance > MAX_REGULATOR_TOLERANCE * this.PressureSensor.Range)
            {
                tolerance = MAX_REGULATOR_TOLERANCE * this.PressureSensor.Range;
            }
            else if (tolerance < MIN_REGULATOR_TOLERANCE * this.PressureSensor.Range)
            {
                tolerance = MIN_REGULATOR_TOLERANCE * this.PressureSensor.Range;
            }

            return this.Setpoint + tolerance;
        }

        private float regulatorLowLimit()
        {
            float tolerance = this.Setpoint * this.Tolerance;

            if (tolerance > MAX_REGULATOR_TOLERANCE * this.PressureSensor.Range)
            {
                tolerance = MAX_REGULATOR_TOLERANCE * this.PressureSensor.Range;
            }
            else if (tolerance < MIN_REGULATOR_TOLERANCE * this.PressureSensor.Range)
            {

                tolerance = MIN_REGULATOR_TOLERANCE * this.PressureSensor.Range;
            }

            return this.Setpoint - tolerance;
        }

        private bool checkRgulatorLimits()
        {
            float high = regulatorHighLimit();
            float low = regulatorLowLimit();

            // Both ends of the band are inclusive.
            if (PressureSensor.Pressure >= low && PressureSensor.Pressure <= high)
                return true;
            return false;

        }





    }
}
