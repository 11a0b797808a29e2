/*
 * Reads a flow value from a serial sensor at 19200 8N1 using a background task that polls every 10
 * ms. Each frame is two 0x7F sync bytes followed by a signed 16-bit value, high byte first. Each
 * complete value is divided by 1232 and added to SignalStatistics, and the resulting average is
 * stored in flow, which the getters return. init starts the task once and opens the port;
 * setSerialPort, connect and disconnect close and reopen the port underneath the task.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Ports;

namespace DorsaTra
{
    class cSensirion : cInstrument
    {
        private enum eMState
        {
            eWAIT_FIRST_7F,
            eWAIT_SECOND_7F,
            eWAIT_DATA_MSB,
            eWAIT_DATA_LSB
        }

        private System.IO.Ports.SerialPort TheSerialPort;
        private System.Threading.Tasks.Task TheTask;
        private System.Action TaskAction;
        
        /// <summary>
        /// Holds the filtered average, written by the task thread after each complete frame.
        /// </summary>
        public float flow;

        private bool bActive;
        /// <summary>
        /// Holds the value while it is assembled across the high-byte and low-byte states.
        /// </summary>
        private short rxFlow;
        /// <summary>
        /// MaxFlow and MinFlow start at 0 until resetMaxMin copies the current flow into both.
        /// </summary>
        private float MaxFlow;
        private float MinFlow;
        private eMState MState;

        public cSensirion()
        {
            SignalStatistics.Alpha = 0.5;
            SignalStatistics.Order = 5;
            SignalStatistics.Window = 10;

            TheSerialPort = new System.IO.Ports.SerialPort();
            bActive = false;

            MState = eMState.eWAIT_FIRST_7F;
        }

        public override string getName()
        {
            return "Sensirion";
        }

        public override bool Error()
        {
            return !isConnected();
        }

        /// <summary>
        /// Keeps the connection state across a rename: it closes the port, renames it, and reopens
        /// only if the port was connected. Any exception is swallowed.
        /// </summary>
        public override void setSerialPort(String comName)
        {
            try
            {
                bool bOpen = isConnected();
                disconnect();
                TheSerialPort.PortName = comName;
                if (bOpen)
                {
                    connect();
                }
            }
            catch 
            {                
            }
        }

        /// <summary>
        /// Unlike a bare connect, calling this again also reopens the port.
        /// </summary>
        public override void init()
        {
            if (!bActive)
            {
                TaskAction = new System.Action(task);
                TheTask = new System.Threading.Tasks.Task(TaskAction);
                TheTask.Start();
                bActive = true;
            }
            connect();
        }

        /// <summary>
        /// Does nothing before init. Otherwise it reopens the port with fixed settings, and a
        /// failed Open leaves the port closed.
        /// </summary>
        public override void connect()
        {
            if (bActive)
            {
                try
                {
                    if (TheSerialPort.IsOpen)
                    {
                        TheSerialPort.Close();
                    }
                    TheSerialPort.BaudRate = 19200;
                    TheSerialPort.DataBits = 8;
                    TheSerialPort.Parity = System.IO.Ports.Parity.None;
                    TheSerialPort.StopBits = System.IO.Ports.StopBits.One;
                    TheSerialPort.Open();                    
                }
                catch 
                {
                }
            }
        }

        public override bool isConnected()
        {
            return TheSerialPort.IsOpen && bActive;
        }

        public override void disconnect()
        {
            if (bActive && TheSerialPort.IsOpen)
            {
                TheSerialPort.Close();
            }
        }

        public override bool isActive()
        {
            return bActive;
        }

        /// <summary>
        /// Each pass drains the waiting bytes through the frame parser. MState persists between
        /// passes, so a frame split across reads is still completed.
        /// </summary>
        private void task()
        {
            while (true)
            {
                int rxByte = -1;

                if(TheSerialPort.IsOpen){
                    // A port closed by another thread, or an unplugged adapter, throws here; the
                    // task goes on, so readings resume after the next connect.
                    try
                    {
					do
					{
						if (TheSerialPort.BytesToRead > 0)
						{
							rxByte = TheSerialPort.ReadByte();
						}
						else
						{
							rxByte = -1;
						}

						if (rxByte >= 0)
						{
							switch (MState)
							{
								case eMState.eWAIT_FIRST_7F:
									if (rxByte == 127)
									{
										MState = eMState.eWAIT_SECOND_7F;
									}
									break;
								case eMState.eWAIT_SECOND_7F:
									if (rxByte == 127)
									{
										MState = eMState.eWAIT_DATA_MSB;
									}
									else
									{
										MState = eMState.eWAIT_FIRST_7F;
									}
									break;
								case eMState.eWAIT_DATA_MSB:
									// A third 0x7F is taken as a resync rather than data, so the
									// high byte can never be 0x7F; the low byte may take any
									// value.
									if (rxByte != 127)
									{
										// An MSB of 0x80 or more makes the short negative.
										// Example: 0xFF gives -256.
										rxFlow = (short)(rxByte * 256);
										MState = eMState.eWAIT_DATA_LSB;
									}
									else
									{
										MState = eMState.eWAIT_FIRST_7F;
									}
									break;
								case eMState.eWAIT_DATA_LSB:
									rxFlow = (short)(rxFlow | rxByte); //LSB
									MState = eMState.eWAIT_FIRST_7F;


									// Example: MSB 0x01 and LSB 0x34 give 308, and 308 / 1232 =
									// 0.25.
									SignalStatistics.Add((double)rxFlow / 1232);
									flow = (float)SignalStatistics.Average;
									if (flow > MaxFlow)
									{
										MaxFlow = flow;
									}
									if (flow < MinFlow)
									{
										MinFlow = flow;
									}
									break;
                                default:
                                    break;
							}

						}

					} while (rxByte >= 0 && TheSerialPort.IsOpen);
                    }
                    catch { }
				}
                System.Threading.Thread.Sleep(10);
            }
        }

        //=====================================================
        public override double getRaw()
        {
            return flow;
        }

        public override double getValue()
        {
            return flow;
        }

        public override double getMaxValue()
        {
            return MaxFlow;
        }

        public override double getMinValue()
        {
            return MinFlow;
        }

        /// <summary>
        /// Restarts the extremes from the current filtered value.
        /// </summary>
        public override void resetMaxMin()
        {
            MaxFlow = flow;
            MinFlow = flow;
        }
    }
}
