/*
 * Talks to a pressure device over a serial port from a background task and keeps the inherited
 * PressureSensor and ReachSetpoint up to date from its readings. Init starts the task; Connect and
 * Disconnect only post a request, which the task applies on its next pass about 10 ms later. A
 * connection state machine opens the port, trying each available port in turn when auto-detection
 * is on, and then hands over to polling. Polling feeds received bytes into the protocol object,
 * writes its outgoing frames and steps a request cycle. That cycle reads the serial number once,
 * then reads pressure repeatedly in kPa, resetting the unit whenever a reply comes in another
 * unit. Failed answers use up commRetry, and when it reaches zero the port is reopened through
 * setup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Globalization;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTra
{
    public class cAdditel : cPressureRegulator
    {
        private enum eCommRequest
        {
            eSTANDBY,
            eCONNECT,
            eDISCONECT
        }

        private enum eCommunicationMSatate
        {
            eDISCONNECTED,
            eSETUP,
            eOPEN,
            ePOLLING
        }

        private enum eOtherRequest
        {
            eSET_PRESSURE,
            eGO,
            ePAUSE,
            eSTOP,
            eCONFIGURATION
        }

        /// <summary>
        /// Each request state builds one frame and moves to its answer state. The answer state
        /// reads replies only once the protocol is no longer waiting, or, for the serial number,
        /// once a new message is pending.
        /// </summary>
        private enum eRequestMState
        {
            eSERIAL_NUMBER,
            eSERIAL_NUMBER_ANSWER,
            eSET_UNIT,
            eSET_UNIT_ANSWER,
            ePRESSURE,
            ePRESSURE_ANSWER,
            eOTHER_MESSAGE,
            eOTHER_ANSWER
        }

        private SerialPort TheSerialPort;
        private Task TheTask;
        private Action TaskAction;
        private cAdditelProtocol AdtProtocol;
        private Stopwatch RequestTimer;
        private Stopwatch TimerToOpen;
        private Stopwatch TimerToReceiveMsg;
        /// <summary>
        /// Counts down from MAX_COMM_RETRY on protocol errors and serial-number timeouts, and any
        /// clean answer resets it. At zero the task reopens the port through setup, so with 3,
        /// three failed answers in a row force a reconnect.
        /// </summary>
        private int commRetry = 0;
        /// <summary>
        /// Bits for requestFlags. In the pressure cycle, any nonzero value sends the machine to
        /// eOTHER_MESSAGE.
        /// </summary>
        private const uint FLAG_SET_PRESSURE = 1;
        private const uint FLAG_GO = 2;
        private const uint FLAG_PAUSE = 4;
        private const uint FLAG_STOP = 8;
        private const uint FLAG_CONFIGURATION = 16;
        private float Range;
        private bool RangeReceived;
        private string SerialNumber = null;
        private bool SerialNumberReceived;
        private float TargetRange;
        private uint requestFlags = 0;
        private bool bActive;

        private eCommRequest CommRequest;
        private eCommunicationMSatate CommState;
        private eRequestMState RequestMState;
        private eOtherRequest OtherRequest;

        private const float REGULATOR_TOLERANCE = 0.01f;
        private const float MAX_REGULATOR_TOLERANCE = 0.01f;
        private const float MIN_REGULATOR_TOLERANCE = 0.01f;
        private const int MAX_COMM_RETRY = 3;
        private bool Regulating = true;
        
        /// <summary>
        /// Index into the sorted list of port names during auto-detection. -1 means the next setup
        /// starts from the first name.
        /// </summary>
        private int portIdx = -1;
        private bool AutoDetectPort = true;
        /// <summary>
        /// True until a serial-number answer or a parsed pressure reading arrives. It is set true
        /// again on every pass while disconnected.
        /// </summary>
        private bool bError = true;

        /// <summary>
        /// The regulator starts disconnected with no task, and Connect has no effect until Init has
        /// run. The timers start here, so their first readings count from construction.
        /// </summary>
        public cAdditel()
        {
            // config pressure filter
            PressureSensor = new cPressureSensor();

            PressureSensor.SignalStatistics.Alpha = 0.5; // weight of past pressure in the filter, between 0 and 1
            PressureSensor.SignalStatistics.Order = 5; // order of the polynomy fitted on the data (odd number)
            PressureSensor.SignalStatistics.Window = 10; // size of the window on wich the dt/dp will be calculated (atleast order + 1)
            PressureSensor.SignalStatistics.RateToConsiderStable = 0.02; // rate to consider the signal is not incresing or decresing (abs(dtdp) to consider stbale * max_range)
            PressureSensor.SignalStatistics.DeltaToConsiderStable = 0.1; // range to consider the signal is "dynamically" stable (delta_p < delta_p * max_range)
            PressureSensor.SignalStatistics.TimeToConsiderStable = 2000; // time in ms the signal must to attend the stable conditions above to be considered stable

            // configure pressure unit and full scale
            PressureSensor.SelectedUnit(ePressureUnits.ePUNIT_PA);
            PressureSensor.SetRange(800000); // start high to avoid triggering software overpressure
            Tolerance = REGULATOR_TOLERANCE;

            // config local variables
            TheSerialPort = new SerialPort();
            AdtProtocol = new cAdditelProtocol();
            RequestMState = eRequestMState.ePRESSURE;
            bActive = false;
            requestFlags = 0;
            TimerToOpen = new Stopwatch();

            // start timers
            RequestTimer = new Stopwatch();
            RequestTimer.Start();
            TimerToReceiveMsg = new Stopwatch();
            TimerToReceiveMsg.Start();
            TimerToOpen.Start();

            // not regulating
            Regulating = false;

            // config state
            CommState = eCommunicationMSatate.eDISCONNECTED;
        }
        public string getName()
        {
            return "Addtel";
        }

        /// <summary>
        /// Reports the protocol object's own error or bError, so it stays true from construction
        /// until the first good answer.
        /// </summary>
        public bool Error()
        {
            return AdtProtocol.Error() || bError;
        }

        /// <summary>
        /// A port name fixes the port and turns auto-detection off; null turns auto-detection back
        /// on, starting again from the first port at the next setup. With a name, the link is
        /// dropped first and the method waits up to 100 × 10 ms = 1 s for the task to close the
        /// port. It reconnects only if the link was connected or connecting before. SerialPort
        /// refuses a PortName change while the port is open, and any exception is swallowed,
        /// leaving the link disconnected.
        /// </summary>
        public override void setSerialPort(string comName)
        {
            if (comName != null)
            {
                try
                {
                    // disconnect
                    bool bConnected = ConnectionStatus != eConnectionStatus.eDISCONNECTED ;
                    // The port must be released before PortName can be changed; the task closes it
                    // on its next pass.
                    Disconnect();
                    for (int i = 0; i < 100 && TheSerialPort.IsOpen; i++) Thread.Sleep(10);

                    // set port
                    portIdx = -1;
                    AutoDetectPort = false;
                    TheSerialPort.PortName = comName;

                    // connect if previously connected
                    if (bConnected)
                    {
                        Connect();
                    }
                }
                catch
                {
 
                }
            }
            else
            {
                // back to automatic port detection
                portIdx = -1;
                AutoDetectPort = true;
            }
        }

        /// <summary>
        /// bActive makes this a one-time start, and Connect and Disconnect are ignored until it has
        /// run.
        /// </summary>
        public override void Init()
        {
            if (!bActive)
            {
                // instante task
                TaskAction = new Action(task);
                TheTask = new Task(TaskAction);
                TheTask.Start();
                bActive = true;
            }
        }

        /// <summary>
        /// Only records the request and reports eCONNECTING; the task moves to setup on its next
        /// pass. It is ignored unless the status is eDISCONNECTED.
        /// </summary>
        public override void Connect()
        {
            if (bActive && ConnectionStatus == eConnectionStatus.eDISCONNECTED)
            {
                CommRequest = eCommRequest.eCONNECT;
                ConnectionStatus = eConnectionStatus.eCONNECTING;
            }
        }

        /// <summary>
        /// TargetRange is the calibrator's range in kPa, the unit it is read in (as cREPi's). It
        /// sets the sensor range, and with it the regulation band, before the request.
        /// </summary>
        public void Connect(float TargetRange)
        {
            this.TargetRange = TargetRange;
            // For example, 700 kPa gives a range of 700000 Pa, and regulatorHighLimit then gives a
            // band of ±7000 Pa.
            PressureSensor.SetRange(TargetRange * 1000);
            Connect();
        }

        /// <summary>
        /// Reports eDISCONNECTED at once, before the port is actually closed. The task closes it on
        /// its next pass, which is why setSerialPort polls IsOpen afterwards.
        /// </summary>
        public override void Disconnect()
        {
            if (bActive && ConnectionStatus != eConnectionStatus.eDISCONNECTED)
            {
                CommRequest = eCommRequest.eDISCONECT;
                ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                
            }
        }

        public override bool isActive()
        {
            return bActive;
        }

        /// <summary>
        /// Each pass applies any pending Connect or Disconnect request, runs one step of the
        /// connection state machine, then sleeps 10 ms. CommRequest and ConnectionStatus are
        /// written both here and by caller threads with no lock, so a request posted during a pass
        /// is picked up on the next one.
        /// </summary>
        private void task()
        {
            while (true)
            {
                // check connection request
                switch (CommRequest)
                {
                    // A connect request that arrives while already in setup, open or polling is
                    // dropped.
                    case eCommRequest.eCONNECT:
                        // connect if its disconnected
                        if (CommState == eCommunicationMSatate.eDISCONNECTED)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        CommRequest = eCommRequest.eSTANDBY;
                        break;

                    case eCommRequest.eDISCONECT:
                        CommState = eCommunicationMSatate.eDISCONNECTED;
                        CommRequest = eCommRequest.eSTANDBY;
                        ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                        break;

                    case eCommRequest.eSTANDBY:
                        break;
                    default:
                        CommRequest = eCommRequest.eSTANDBY;
                        break;
                }

                switch (CommState)
                {
                    case eCommunicationMSatate.eDISCONNECTED:
                        // close com
                        if (TheSerialPort.IsOpen)
                        {
                            TheSerialPort.Close();
                        }
                        ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                        bError = true;
                        break;

                    case eCommunicationMSatate.eSETUP:
                        try
                        {
                            ConnectionStatus = eConnectionStatus.eCONNECTING;

                            // close com
                            if (TheSerialPort.IsOpen)
                            {
                                TheSerialPort.Close();
                            }

                            // try new port
                            if (AutoDetectPort)
                            {
                                // Each setup pass tries the next name in sorted order and wraps
                                // around. With COM1, COM3 and COM4 and portIdx 2, the index goes
                                // to 3, wraps to 0, and COM1 is tried. The list is read again
                                // every time, so ports that appear or vanish shift which name an
                                // index points to.
                                try
                                {
                                    // get posible ports
                                    List<string> portList = new List<string>(SerialPort.GetPortNames());
                                    if (portList.Count > 0)
                                    {
                                        portList.Sort();

                                        // increase port index
                                        if (portIdx < 0)
                                        {
                                            // from start
                                            portIdx = 0;
                                        }
                                        else
                                        {
                                            portIdx++;
                                        }

                                        if (portIdx >= portList.Count)
                                        {
                                            portIdx = 0;
                                        }

                                        // set port
                                        TheSerialPort.PortName = portList[portIdx];
                                    }
                                    else
                                    {
                                        portIdx = -1;
                                    }
                                }
                                catch
                                {
                                    portIdx = -1;
                                }
                            }

                            // With auto-detection on but no ports found, nothing is opened and the
                            // state stays at setup for the next pass.
                            if (portIdx >= 0 || !AutoDetectPort)
                            {
                                // configure locate com comm
                                TheSerialPort.BaudRate = 9600;
                                TheSerialPort.DataBits = 8;
                                TheSerialPort.Parity = Parity.None;
                                TheSerialPort.StopBits = StopBits.One;
                                // If Open throws, the catch below leaves the state at eSETUP. The
                                // next pass then moves on to the next port, or retries the fixed
                                // one.
                                TheSerialPort.Open();

                                // config retrys
                                commRetry = MAX_COMM_RETRY;

                                // next state
                                CommState = eCommunicationMSatate.eOPEN;
                                TimerToOpen.Restart();
                            }
                        }
                        catch
                        {

                        }
                        break;
                    // A successful Open normally leaves IsOpen true, so this usually goes straight
                    // to polling, starting with a serial-number request. The 200 ms fallback sends
                    // it back to setup.
                    case eCommunicationMSatate.eOPEN:
                        if (TheSerialPort.IsOpen)
                        {
                            // next address
                            CommState = eCommunicationMSatate.ePOLLING;
                            RequestMState = eRequestMState.eSERIAL_NUMBER;
                        }
                        else if( TimerToOpen.ElapsedMilliseconds > 200)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        break;
                    case eCommunicationMSatate.ePOLLING:
                        // run protocol
                        try
                        {
                            communicationPoll();
                        }
                        catch
                        {
                            // Port I/O failed (unit unplugged): reopen through setup.
                            commRetry = 0;
                        }

                        // check message not timeot
                        if (commRetry == 0)
                        {
                            // comunication failed
                            CommState = eCommunicationMSatate.eSETUP;
                            ConnectionStatus = eConnectionStatus.eCONNECTING;
                        }
                        break;
                    default:
                        break;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Drains every waiting byte into the protocol object one at a time, then calls poll(-1)
        /// once when none is left. It then writes any frame the protocol has ready. After that it
        /// runs one step of the request machine, which either queues the next request or reads all
        /// pending replies. Every frame is addressed to 255.
        /// </summary>
        private void communicationPoll()
        {
            int bytesTomRead;
            byte[] messageToSend;
            
            // poll protocol
            if (TheSerialPort.IsOpen)
            {
                do
                {
                    if (TheSerialPort.BytesToRead > 0)
                    {
                        bytesTomRead = TheSerialPort.ReadByte();
                    }
                    else
                    {
                        bytesTomRead = -1;
                    }
                    AdtProtocol.poll(bytesTomRead);
                }
                while (bytesTomRead >= 0 && TheSerialPort.IsOpen);

                // get message to send
                messageToSend = AdtProtocol.getMessageToSend();
                if (messageToSend != null && messageToSend.Length != 0)
                {
                    // send data to port
                    TheSerialPort.Write(messageToSend, 0, messageToSend.Count()); 
                }
            }
            else
            {
                // With the port closed nothing is read or written, but the request machine below
                // still runs.
                bError = true;

            }

            switch (RequestMState)
            {
                // The received flags are cleared and the receive timer restarted, so the answer
                // state times out 200 ms after this request.
                case eRequestMState.eSERIAL_NUMBER:
                    // make message
                    cAdditelFrame aMessage = new cAdditelFrame();
                    aMessage.address = 255;
                    aMessage.read = true;
                    aMessage.opcode = "OCODE";
                    AdtProtocol.sendMessage(aMessage);

                    RequestMState = eRequestMState.eSERIAL_NUMBER_ANSWER;
                    RangeReceived = false;
                    SerialNumberReceived = false;
                    TimerToReceiveMsg.Restart();
                    break;

                case eRequestMState.eSERIAL_NUMBER_ANSWER:
                    // check receive state
                    if (!AdtProtocol.isWaitingAnswer() || AdtProtocol.isNewMessagePending())
                    {
                        cAdditelFrame message = null;
                        do
                        {
                            message = AdtProtocol.getMessage();
                            if (message != null)
                            {
                                TimerToReceiveMsg.Restart();
                                ConnectionStatus = eConnectionStatus.eCONNECTED;
                                // Any reply other than OCODE makes the cycle ask for the serial
                                // number again.
                                if (message.opcode == "OCODE")
                                {
                                    // An OCODE answer with no parameters gives an empty serial
                                    // number.
                                    SerialNumber = message.parameters != null ? message.parameters[0] : "";
                                    SerialNumberReceived = true;
                                    bError = false;
                                    RequestMState = eRequestMState.ePRESSURE;
                                }
                                else
                                {
                                    RequestMState = eRequestMState.eSERIAL_NUMBER;
                                }
                            }
                        }
                        while (message != null);
                    
                        // Either a protocol error or 200 ms without any reply counts as one failed
                        // attempt. Otherwise the retry budget is refilled.
                        if (AdtProtocol.Error() || TimerToReceiveMsg.ElapsedMilliseconds > 200)
                        {
                            // try again
                            RequestMState = eRequestMState.eSERIAL_NUMBER;
                            if (commRetry > 0)
                            {
                                commRetry--;
                            }
                        }
                        else
                        {
                            // reset timeout
                            commRetry = MAX_COMM_RETRY;
                           
                        }

                    }
                    break;
                case eRequestMState.eSET_UNIT:
                    // change to KPA
                    cAdditelFrame frame = new cAdditelFrame();
                    frame.address = 255;
                    frame.read = false;
                    frame.opcode = "OUNIT";
                    frame.parameters = new List<string>();
                    frame.parameters.Add("KPA");
                    AdtProtocol.sendMessage(frame);

                    RequestMState = eRequestMState.eSET_UNIT_ANSWER;
                    break;
                // Moves on only when the reply is OK; any other outcome sends the unit command
                // again. commRetry here counts only protocol errors, so a refusal is re-sent
                // without using up retries.
                case eRequestMState.eSET_UNIT_ANSWER:
                    bool unitChanged = false;
                    // check receive state
                    if (!AdtProtocol.isWaitingAnswer())
                    {
                        cAdditelFrame message = null;
                        do
                        {
                            message = AdtProtocol.getMessage();
                            if (message != null)
                            {
                                ConnectionStatus = eConnectionStatus.eCONNECTED;
                                if (message.opcode == "OUNIT")
                                {
                                    if (message.parameters != null && message.parameters[0] == "OK")
                                    {
                                        RequestMState = eRequestMState.ePRESSURE;
                                        unitChanged = true;
                                    }
                                    else
                                    {
                                        RequestMState = eRequestMState.eSET_UNIT;
                                    }
                                }
                            }

                        }
                        while (message != null);

                        if (AdtProtocol.Error())
                        {
                            // try again
                            if (commRetry > 0)
                            {
                                commRetry--;
                            }
                        }
                        else
                        {
                            // reset timeout
                            commRetry = MAX_COMM_RETRY;
                        }

                        if (!unitChanged)
                        {
                            // try again
                            RequestMState = eRequestMState.eSET_UNIT;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    break;

                // Pressure reads go back to back: each answer leads straight to the next request
                // unless a unit reset or a pending flag comes first.
                case eRequestMState.ePRESSURE:
                    // config message
                    cAdditelFrame message2 = new cAdditelFrame();
                    message2.address = 255;
                    message2.read = true;
                    message2.opcode = "MRMD";
                    AdtProtocol.sendMessage(message2);

                    RequestMState = eRequestMState.ePRESSURE_ANSWER;
                    break;

                // A reading is accepted only when its unit field is KPA. Any other or missing unit
                // causes the unit to be set again before polling continues.
                case eRequestMState.ePRESSURE_ANSWER:
                    // check receive state
                    if (!AdtProtocol.isWaitingAnswer() )
                    {
                        cAdditelFrame message = null;
                        do
                        {
                            message = AdtProtocol.getMessage();
                            if (message != null)
                            {
                                ConnectionStatus = eConnectionStatus.eCONNECTED;
                                if (message.opcode == "MRMD")
                                {
                                    if (message.parameters != null && message.parameters.Count > 1 && message.parameters[1] == "KPA")
                                    {
                                        float pressure;
                                        // A comma decimal separator is accepted. "101,3" with unit
                                        // KPA parses as 101.3 and is passed on as 101300 Pa, the
                                        // sensor's selected unit. A value that does not parse is
                                        // dropped without any state change.
                                        if (float.TryParse(message.parameters[0].Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out pressure))
                                        {
                                            PressureSensor.ProcessPressure(pressure*1000);
                                            // Refreshed on every accepted reading, so a caller
                                            // checking ReachSetpoint sees the band test from the
                                            // latest reading.
                                            ReachSetpoint = checkRgulatorLimits();
                                            bError = false;
                                        }
                                    }
                                    else
                                    {
                                        RequestMState = eRequestMState.eSET_UNIT;
                                    }
                                }
                            }

                        }
                        while (message != null);

                        if (AdtProtocol.Error())
                        {
                            // try again
                            if (commRetry > 0)
                            {
                                commRetry--;
                            }
                        }
                        else
                        {
                            // reset timeout
                            commRetry = MAX_COMM_RETRY;
                        }

                        // Unless a flag is pending, a unit mismatch leaves the state at eSET_UNIT,
                        // so the unit command goes out before the next reading. In every other
                        // case the next pass requests pressure again.
                        if (requestFlags != 0)
                        {
                            RequestMState = eRequestMState.eOTHER_MESSAGE;
                            break;
                        }
                        else if (RequestMState != eRequestMState.eSET_UNIT)
                        {
                            // no more comand to send
                            RequestMState = eRequestMState.ePRESSURE;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                    break;

                // Neither of these two states sends a frame; both return straight to the pressure
                // request.
                case eRequestMState.eOTHER_MESSAGE:
                    // no comand to send, back to pression request
                    RequestMState = eRequestMState.ePRESSURE;
                    break;
                case eRequestMState.eOTHER_ANSWER:
                    // no comand to send, back to pression request
                    RequestMState = eRequestMState.ePRESSURE;
                    break;
            }
        }

        /// <summary>
        /// Succeeds only when connected and requestFlags is clear. It polls every 10 ms while
        /// RequestTimer reads under 500 ms.
        /// </summary>
        private bool checkSuccess()
        {
            if (ConnectionStatus == eConnectionStatus.eCONNECTED)
            {
                // wait 500ms is not success messages
                while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                {
                    Thread.Sleep(10);
                }

                if (requestFlags == 0)
                {
                    // success
                    return true;
                }
                else
                {
                    // failed
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Whichever branch runs, eps ends up as REGULATOR_TOLERANCE × Range, so the half-width of
        /// the band depends on the range alone. With the starting range of 800000 Pa it is 8000 Pa,
        /// and a setpoint of 300000 gives a high limit of 308000.
        /// </summary>
        private float regulatorHighLimit()
        {
            float eps = Setpoint * Tolerance;
            // limit tolerance
            if (eps > REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                eps = REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            else if (eps < REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                eps = REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            return Setpoint + eps;
        }

        /// <summary>
        /// Mirrors the high limit: the same 800000 Pa range and 300000 setpoint give a low limit of
        /// 292000.
        /// </summary>
        private float regulatorLowLimit()
        {
            float eps = Setpoint * Tolerance;
            // limit tolerance
            if (eps > REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                eps = REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            else if (eps < REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                eps = REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            return Setpoint - eps;
        }

        /// <summary>
        /// Both limits are inclusive, so readings of exactly 292000 or 308000 in the example above
        /// both count as reached.
        /// </summary>
        private bool checkRgulatorLimits()
        {
            float setpointHighLimit = regulatorHighLimit();
            float setpointLowLimit = regulatorLowLimit();
            if ((PressureSensor.Pressure >= setpointLowLimit) && PressureSensor.Pressure <= setpointHighLimit)
            {
                // pressure in the limits
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the Regulating field, which the constructor sets to false.
        /// </summary>
        public bool isRegulating()
        {
            return Regulating;
        }
    }
}
