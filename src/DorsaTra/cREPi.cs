/*
 * Drives a pressure regulator over a serial line from one background task that loops every 10 ms.
 * Public calls such as Connect, Disconnect, Setpoint, Go, Pause and Stop never touch the port
 * themselves. They set CommRequest or bits in requestFlags, and the task acts on those values. The
 * outer machine in task moves through disconnected, setup, open and polling: setup chooses a port
 * and opens it at 9600 8N1, and polling runs communicationPoll. communicationPoll feeds received
 * bytes to cCRLFProtocol, sends its queued text and steps an inner request machine, which reads
 * configuration first and then alternates pressure reads with one pending command at a time.
 * commRetry counts failures until the link is rebuilt through setup, and Init must run before
 * Connect has any effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorsaTra
{
    /// <summary>
    /// Readings go to PressureSensor and ReachSetpoint, while bError and the protocol's own error
    /// together drive Error().
    /// </summary>
    public class cREPi : cPressureRegulator
    {
        /// <summary>
        /// Relative band stored in Tolerance. regulatorHighLimit and regulatorLowLimit multiply it
        /// by Setpoint and then compare the result with the range-based limit constants.
        /// </summary>
        private const float REGULATOR_TOLERANCE = 0.01f;
        private const float MAX_REGULATOR_TOLERANCE = 0.01f;  //1%
        private const float MIN_REGULATOR_TOLERANCE = 0.01f;  //1%

        /// <summary>
        /// Carries a request from a caller thread to the task. The task acts on it once and then
        /// resets it to eSTANDBY, so repeated passes do not repeat the action.
        /// </summary>
        private enum eCommRequest
        {
            eSTANDBY,
            eCONNECT,
            eDISCONECT           
        }

        /// <summary>
        /// Outer link state, read and written by the task loop.
        /// </summary>
        private enum eCommunicationMSatate
        {
            eDISCONNECTED,
            eSETUP,
            eOPEN,
            ePOLLING
        }

        /// <summary>
        /// Records which command is waiting for its reply in eOTHER_ANSWER, so that an OK clears
        /// the matching flag and updates Regulating.
        /// </summary>
        private enum eOtherRequest
        {
            eSET_PRESSURE,
            eGO,
            ePAUSE,
            eSTOP,
            eCONFIGURATION
        }

        /// <summary>
        /// Inner request cycle used while polling. Each request state queues a message and hands
        /// over to its answer state.
        /// </summary>
        private enum eRequestMState
        {
            eCONFIGURATIONS,
            eCONFIGURATIONS_ANSWER,
            ePRESSURE,
            ePRESSURE_ANSWER,
            eOTHER_MESSAGE,
            eOTHER_ANSWER
        }

        //--Request Messages-------------------------------------------
        private const uint FLAG_SET_PRESSURE = 0x00000001;
        /// <summary>
        /// One bit per pending command in requestFlags. Caller methods set the bits, and they are
        /// cleared only when the device answers OK. eOTHER_MESSAGE sends the lowest set bit first.
        /// </summary>
        private const uint FLAG_GO = 0x00000002;
        private const uint FLAG_PAUSE = 0x00000004;
        private const uint FLAG_STOP = 0x00000008;
        private const uint FLAG_CONFIGURATION = 0x00000010;

        /// <summary>
        /// Number of failed answer passes allowed before polling falls back to setup. commRetry is
        /// reset to this value on each answer pass without a protocol error.
        /// </summary>
        private const int MAX_COMM_RETRY = 3;

        //--STATE MACHINE----------------------------------
        private System.IO.Ports.SerialPort TheSerialPort;
        private System.Threading.Tasks.Task TheTask;
        private System.Action TaskAction;
        private cCRLFProtocol CRLFProtocol;
        /// <summary>
        /// Restarted whenever a caller queues a command. Callers wait at most until 500 ms after
        /// that moment for earlier commands to clear.
        /// </summary>
        private System.Diagnostics.Stopwatch RequestTimer;
        /// <summary>
        /// Restarted when Open succeeds. eOPEN gives the port 200 ms to report open before setup
        /// runs again.
        /// </summary>
        private System.Diagnostics.Stopwatch TimerToOpen;
        /// <summary>
        /// Measures silence while an answer is awaited: 200 ms in the configuration exchange and
        /// 100 ms for other commands. It is restarted on each received message, so only a gap
        /// counts.
        /// </summary>
        private System.Diagnostics.Stopwatch TimerToReceiveMsg;
        private eCommRequest CommRequest;
        private eCommunicationMSatate CommState;
        private eRequestMState RequestMState;
        private eOtherRequest OtherRequest;
        private int commRetry;
        /// <summary>
        /// Index into the sorted port list during auto-detection. A value of -1 makes the next
        /// setup start from the first port.
        /// </summary>
        private int portIdx = -1;
        /// <summary>
        /// Turned off once setSerialPort names a port. A null name turns detection back on.
        /// </summary>
        private bool AutoDetectPort = true;
        private float Range;
        private bool RangeReceived;
        private string SerialNumber;
        private bool SerialNumberReceived;
        /// <summary>
        /// Range the device must report. 0 accepts any range; a different nonzero range drops the
        /// link back to setup.
        /// </summary>
        private float TargetRange;
        /// <summary>
        /// Set true by an acknowledged GO and false by an acknowledged PAUSE or STOP. The
        /// constructor resets it to false.
        /// </summary>
        private bool Regulating = true;
        //-------------------------------------------------

        private uint requestFlags;
        /// <summary>
        /// Becomes true once Init has started the task. Connect and Disconnect do nothing before
        /// that.
        /// </summary>
        private bool bActive;
        /// <summary>
        /// Starts true. It is cleared by a completed configuration exchange, a parsed pressure or
        /// any OK, and set again on every disconnected pass or on a range mismatch.
        /// </summary>
        private bool bError = true;

        /// <summary>
        /// Configures the sensor filter, selects ePUNIT_PA and sets a range of 800000, but starts
        /// no task and opens no port; Init and Connect do that.
        /// </summary>
        public cREPi()
        {
            PressureSensor = new cPressureSensor();
            PressureSensor.SignalStatistics.Alpha = 0.5;
            PressureSensor.SignalStatistics.Order = 5;
            PressureSensor.SignalStatistics.Window = 10;
            PressureSensor.SignalStatistics.RateToConsiderStable = 0.02;
            PressureSensor.SignalStatistics.DeltaToConsiderStable = 0.1;
            PressureSensor.SignalStatistics.TimeToConsiderStable = 2000;
            PressureSensor.SelectedUnit(ePressureUnits.ePUNIT_PA);
            PressureSensor.SetRange(800000);
            Tolerance = REGULATOR_TOLERANCE;

            TheSerialPort = new System.IO.Ports.SerialPort();
            CRLFProtocol = new cCRLFProtocol();
            // Only a placeholder: eOPEN switches it to eCONFIGURATIONS before the first poll.
            RequestMState = eRequestMState.ePRESSURE;            
            bActive = false;
            requestFlags = 0;
            RequestTimer = new System.Diagnostics.Stopwatch();
            RequestTimer.Start();
            TimerToReceiveMsg = new System.Diagnostics.Stopwatch();
            TimerToReceiveMsg.Start();
            Regulating = false;
            CommState = eCommunicationMSatate.eDISCONNECTED;
            TimerToOpen = new System.Diagnostics.Stopwatch();
            TimerToOpen.Start();
        }

       public string getName()
        {
            return "REPi";
        }

        /// <summary>
        /// Reports true while disconnected, because each disconnected pass sets bError. It also
        /// reports true until the first configuration or pressure answer, and whenever the protocol
        /// layer reports an error.
        /// </summary>
        public bool Error()
        {
            return CRLFProtocol.Error() || bError;
        }

        /// <summary>
        /// A non-null name pins the port and stops auto-detection, and a link that was up is
        /// dropped and reopened on the new port. A null name only re-enables detection, which
        /// restarts at the first sorted port on the next setup.
        /// </summary>
        public override void setSerialPort(String comName)
        {
            if (comName != null)
            {
                try
                {
                    bool bOpen = ConnectionStatus != eConnectionStatus.eDISCONNECTED;
                    Disconnect();
                    // The task closes the port on its next pass; PortName can change only then.
                    for (int i = 0; i < 100 && TheSerialPort.IsOpen; i++) System.Threading.Thread.Sleep(10);
                    portIdx = -1;
                    AutoDetectPort = false;
                    // Any exception, for example from setting PortName, is swallowed.
                    TheSerialPort.PortName = comName;
                    // Reconnects only if the link was connecting or connected before the change.
                    if (bOpen)
                    {
                        Connect();
                    }
                }
                catch
                {
                }
            }
            else {
                portIdx = -1;
                AutoDetectPort = true;
            }
        }

        /// <summary>
        /// Starts the background loop once; later calls do nothing. The loop in task has no exit
        /// condition, so the task runs from then on.
        /// </summary>
        public override void Init()
        {
            if (!bActive)
            {
                TaskAction = new System.Action(task);
                TheTask = new System.Threading.Tasks.Task(TaskAction);
                TheTask.Start();
                bActive = true;
            }
        }

        /// <summary>
        /// Only queues a request, and the task moves to setup on its next pass. ConnectionStatus
        /// stays eCONNECTING until the device sends its first non-empty reply in polling.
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
        /// Stores the range the device must report, then connects. A nonzero value that differs
        /// from the reply makes polling drop back to setup, and with auto-detection the next port
        /// is then tried.
        /// </summary>
        public void Connect(float TargetRange)
        {            
            this.TargetRange = TargetRange;
            Connect();
        }

        /// <summary>
        /// Sets ConnectionStatus at once. The task closes the port on its next pass through the
        /// disconnected state.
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

        //--STATE MACHINE-------------------------------------------------
        private void task()
        {
            // Each pass first applies at most one caller request and then runs one step of the
            // link state.
            while (true)
            {
                switch (CommRequest)
                {
                    //Connect
                    case eCommRequest.eCONNECT:
                        {
                            // Connect while already in setup, open or polling leaves the link
                            // state unchanged and only clears the request.
                            if (CommState == eCommunicationMSatate.eDISCONNECTED)
                            {
                                CommState = eCommunicationMSatate.eSETUP;
                            }                            
                            CommRequest = eCommRequest.eSTANDBY;
                        }
                        break;
                    //Disconnect
                    case eCommRequest.eDISCONECT:
                        {
                            CommState = eCommunicationMSatate.eDISCONNECTED;
                            CommRequest = eCommRequest.eSTANDBY;
                            ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                        }
                        break;
                    //Do nothing
                    case eCommRequest.eSTANDBY:
                        {
                           
                        }
                        break;
                    default:
                        {                           
                            CommRequest = eCommRequest.eSTANDBY;
                        }
                        break;
                }

                switch (CommState)
                {
                    case eCommunicationMSatate.eDISCONNECTED:
                        // Runs on every pass while disconnected, so the port stays closed and
                        // bError stays set.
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
                            // Setup always starts from a closed port, so a retry after a failed
                            // link reopens the port from scratch.
                            if (TheSerialPort.IsOpen)
                            {
                                TheSerialPort.Close();
                            }
                            // Each setup pass tries the next name in sorted order and wraps at the
                            // end. Example with ports COM1 and COM3: portIdx -1 gives COM1, the
                            // next setup gives COM3, and the one after wraps back to COM1.
                            if (AutoDetectPort)
                            {
                                try
                                {
                                    List<string> ports = new List<String>(System.IO.Ports.SerialPort.GetPortNames());
                                    if (ports.Count > 0)
                                    {
                                        ports.Sort();

                                        if (portIdx < 0)
                                        {
                                            portIdx = 0;
                                        }
                                        else
                                        {
                                            portIdx++;
                                        }

                                        if (portIdx >= ports.Count)
                                        {
                                            portIdx = 0;
                                        }

                                        TheSerialPort.PortName = ports[portIdx];
                                    }
                                    else
                                    {
                                        // With no ports, portIdx -1 skips the open below, so setup
                                        // repeats every 10 ms until a port appears.
                                        portIdx = -1;
                                    }
                                }
                                catch
                                {
                                    portIdx = -1;
                                }
                            }

                            // Opens either the detected port or the fixed name. If Open throws,
                            // the state stays in setup for the next pass, which with detection
                            // moves on to the next port.
                            if (portIdx >= 0 || (AutoDetectPort == false) )
                            {
                                TheSerialPort.BaudRate = 9600;
                                TheSerialPort.DataBits = 8;
                                TheSerialPort.Parity = System.IO.Ports.Parity.None;
                                TheSerialPort.StopBits = System.IO.Ports.StopBits.One;
                                TheSerialPort.Open();
                                // A new link gets a full retry budget.
                                commRetry = MAX_COMM_RETRY;
                                CommState = eCommunicationMSatate.eOPEN;
                                TimerToOpen.Restart();
                            }
                        }
                        catch
                        {                             
                        }
                        break;
                    case eCommunicationMSatate.eOPEN:
                        if (TheSerialPort.IsOpen)
                        {
                            CommState = eCommunicationMSatate.ePOLLING;
                            // Every new link reads configuration before any pressure request is
                            // made.
                            RequestMState = eRequestMState.eCONFIGURATIONS;
                        }
                        else
                        {
                            //Aguarda abrir com sucesso. Tempo máximo de 200ms
                            if (TimerToOpen.ElapsedMilliseconds > 200)
                            {
                                CommState = eCommunicationMSatate.eSETUP;
                            }
                        }
                        break;
                    case eCommunicationMSatate.ePOLLING:
                        try
                        {
                            communicationPoll();
                        }
                        catch
                        {
                            // Port I/O failed (unit unplugged): rebuild the link through setup.
                            commRetry = 0;
                        }
                        // commRetry reaches zero through the catch above, through repeated failed
                        // answers, or through a range mismatch. Setup then closes and reopens the
                        // port.
                        if (commRetry == 0)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                            ConnectionStatus = eConnectionStatus.eCONNECTING;
                        }
                        break;
                    default:
                        break;
                }

                // Sets the 10 ms pace of both machines, and every timeout here is checked only at
                // this granularity.
                System.Threading.Thread.Sleep(10);
            }
        }
        //====MAQIUNA DE ESTADO DE COMUNICACAO=============================
        private void communicationPoll()
        {
            //Processa RX
            int rxByte = -1;

            // Drains all waiting bytes into the protocol. The final -1 also reaches poll once per
            // pass, so the protocol runs even with no input. After that, the text from
            // getMessageToSend is written if there is any.
            if (TheSerialPort.IsOpen)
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
                    CRLFProtocol.poll(rxByte);

                } while (rxByte >= 0 && TheSerialPort.IsOpen);

                string txMessage = CRLFProtocol.getMessageToSend();
                if (txMessage != null && txMessage.Length > 0)
                {
                    TheSerialPort.Write(txMessage);
                }
            }
            else
            {
                // A closed port here only marks the device in error; the request machine below
                // still runs.
                bError = true;
            }

            // Runs one step of the request cycle per pass. A request state queues text with
            // sendMessage, and that text goes out on the next pass. Answer states read replies
            // once the protocol has stopped waiting or holds a message.
            switch (RequestMState)
            {
                //REquest...Configuration
                case eRequestMState.eCONFIGURATIONS:
                    {
                        // Both flags are cleared so that an OK counts only when the range and the
                        // serial number arrive in this same exchange.
                        CRLFProtocol.sendMessage("c");
                        RequestMState = eRequestMState.eCONFIGURATIONS_ANSWER;
                        RangeReceived = false;
                        SerialNumberReceived = false;
                        TimerToReceiveMsg.Restart();
                    }
                    break;
                //Process answer of configurations
                case eRequestMState.eCONFIGURATIONS_ANSWER:
                    {
                        // Replies are checked only when the protocol has finished waiting or holds
                        // a message; otherwise this state idles for the pass.
                        if (CRLFProtocol.isWaitingAnswer() == false || CRLFProtocol.isNewMessagePending())
                        {
                            String ans = null;
                            do
                            {
                                // Reads every queued reply in this pass, and a null from
                                // getMessage ends the loop.
                                ans = CRLFProtocol.getMessage();
                                if (ans != null && ans.Length > 0)
                                {
                                    TimerToReceiveMsg.Restart();
                                    // Any non-empty reply counts as the device answering, so the
                                    // link is reported connected from here on.
                                    ConnectionStatus = eConnectionStatus.eCONNECTED;
                                    // Replies have the form key=value and are split on both '='
                                    // and '_'. Example: "r=800" yields the parts "r" and "800",
                                    // and the range becomes 800.
                                    string[] strBuff = ans.Split(
                                    new char[] { 
                                            '=',
                                            '_',
                                        });

                                    if (strBuff[0] == "r")
                                    {
                                        int aux;
                                        if (strBuff.Count() >= 2 && int.TryParse(strBuff[1], out aux))
                                        {
                                            Range = (float)aux;
                                            RangeReceived = true;
                                        }
                                    }
                                    else if (strBuff[0] == "n")
                                    {
                                        if (strBuff.Count() >= 2)
                                        {
                                            SerialNumber = strBuff[1];
                                            SerialNumberReceived = true;
                                        }
                                    }
                                    else if (strBuff[0] == "OK")
                                    {
                                        // OK ends the exchange. If either value is missing, the
                                        // query is sent again.
                                        if (RangeReceived && SerialNumberReceived)
                                        {
                                            bError = false;
                                            RequestMState = eRequestMState.ePRESSURE;
                                        }
                                        else
                                        {
                                            RequestMState = eRequestMState.eCONFIGURATIONS;
                                        }
                                    }
                                    else if (strBuff[0] == "ERRO!")
                                    {
                                        RequestMState = eRequestMState.eCONFIGURATIONS;
                                    }
                                }

                            } while (ans != null);

                            // A protocol error, or more than 200 ms since the last reply, restarts
                            // the query and uses up one retry. With commRetry at 3, three such
                            // passes in a row send the link back to setup.
                            if (CRLFProtocol.Error() || TimerToReceiveMsg.ElapsedMilliseconds > 200)
                            {
                                //Try again
                                RequestMState = eRequestMState.eCONFIGURATIONS;

                                if (commRetry > 0)
                                {
                                    commRetry--;
                                }
                            }
                            else
                            {
                                commRetry = MAX_COMM_RETRY;
                            }

                            // The range check runs after each answer pass. A mismatch sets
                            // commRetry to 0, so the task returns to setup. Example: TargetRange
                            // 800 and the reply "r=1000" drop the link.
                            if (TargetRange != 0 && RangeReceived)
                            {
                                if (Range != TargetRange)
                                {
                                    bError = true;
                                    commRetry = 0;
                                }
                            }
                        }
                    }
                    break;
                //Request pressure
                case eRequestMState.ePRESSURE:
                    {
                        // Pressure query, sent on every cycle and between commands.
                        CRLFProtocol.sendMessage("l");
                        RequestMState = eRequestMState.ePRESSURE_ANSWER;                       
                    }
                    break;
                //Wait pressure answer
                case eRequestMState.ePRESSURE_ANSWER:
                    {
                        // Unlike the configuration answer, this waits only on isWaitingAnswer and
                        // has no timer of its own. Only a protocol error counts against commRetry.
                        if (CRLFProtocol.isWaitingAnswer() == false)
                        {
                            String ans = null;
                            do
                            {
                                ans = CRLFProtocol.getMessage();
                                if (ans != null && ans.Length > 0)
                                {
                                    ConnectionStatus = eConnectionStatus.eCONNECTED;
                                    string[] strBuff = ans.Split(
                                    new char[] { 
                                            '=',
                                            '_',
                                        });

                                    // Example: "l=1,5" becomes "1.5" and is passed on as 1500
                                    // after the ×1000 scaling below.
                                    if (strBuff[0] == "l" && strBuff.Count() > 1)
                                    {
                                        //Alguns f/w enviam "," e outros '.', aceita os dois
                                        strBuff[1] = strBuff[1].Replace(',', '.');
                                        float aux;
                                        if (float.TryParse(strBuff[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out aux))
                                        {
                                            // Readings are multiplied by 1000 here, and Setpoint
                                            // is divided by 1000 when it is sent, so both use the
                                            // same scale.
                                            PressureSensor.ProcessPressure(aux * 1000f);
                                            // ReachSetpoint is recomputed from each new reading
                                            // against the current Setpoint.
                                            ReachSetpoint = checkRgulatorLimits();
                                            bError = false;                                            
                                        }
                                    }
                                }

                            } while (ans != null);
                        
                            if(CRLFProtocol.Error())
                            {   
                                if (commRetry > 0)
                                {
                                    commRetry--;
                                }
                            }
                            else
                            {
                                commRetry = MAX_COMM_RETRY;
                            }

                            // Pending commands go out only after a pressure answer, so a pressure
                            // read happens between any two commands.
                            if (requestFlags != 0)
                            {
                                RequestMState = eRequestMState.eOTHER_MESSAGE;
                            }
                            else
                            {
                                RequestMState = eRequestMState.ePRESSURE;
                            }
                        }
                    }
                    break;
                //Other messages (set pressure, go, pause, etc)
                case eRequestMState.eOTHER_MESSAGE:
                    {
                        // Sends only one command per cycle, in this order: set pressure, go,
                        // pause, stop, configuration. Its flag stays set until an OK arrives, so a
                        // command that fails or times out is sent again after the next pressure
                        // read.
                        if( (requestFlags & FLAG_SET_PRESSURE) != 0)
                        {
                            // Example: a Setpoint of 250000 sends "p=250".
                            CRLFProtocol.sendMessage(string.Format("p={0}", Setpoint / 1000f));
                            OtherRequest = eOtherRequest.eSET_PRESSURE;
                            RequestMState = eRequestMState.eOTHER_ANSWER;
                            TimerToReceiveMsg.Restart();
                        }
                        else if ((requestFlags & FLAG_GO) != 0)
                        {
                            CRLFProtocol.sendMessage(string.Format("G"));
                            OtherRequest = eOtherRequest.eGO;
                            RequestMState = eRequestMState.eOTHER_ANSWER;
                            TimerToReceiveMsg.Restart();
                        }
                        else if ((requestFlags & FLAG_PAUSE) != 0)
                        {
                            CRLFProtocol.sendMessage(string.Format("g"));
                            OtherRequest = eOtherRequest.ePAUSE;
                            RequestMState = eRequestMState.eOTHER_ANSWER;
                            TimerToReceiveMsg.Restart();
                        }
                        else if ((requestFlags & FLAG_STOP) != 0)
                        {
                            CRLFProtocol.sendMessage(string.Format("s"));
                            OtherRequest = eOtherRequest.eSTOP;
                            RequestMState = eRequestMState.eOTHER_ANSWER;
                            TimerToReceiveMsg.Restart();
                        }
                        else if ((requestFlags & FLAG_CONFIGURATION) != 0)
                        {
                            CRLFProtocol.sendMessage(string.Format("c"));
                            OtherRequest = eOtherRequest.eCONFIGURATION;
                            RequestMState = eRequestMState.eOTHER_ANSWER;
                            TimerToReceiveMsg.Restart();
                        }
                        else
                        {
                            // If no known bit is set, the cycle goes back to reading pressure.
                            RequestMState = eRequestMState.ePRESSURE;                            
                        }
                    }
                    break;
                //Wait answer of other messages
                case eRequestMState.eOTHER_ANSWER:
                    {
                        if (CRLFProtocol.isWaitingAnswer() == false || CRLFProtocol.isNewMessagePending())
                        {
                            String ans = null;
                            // Becomes true on an error, after 100 ms, or on an "ERRO!" or "OK"
                            // reply; until then the state keeps waiting here.
                            bool timeout = false;

                            // The timeout is judged before replies are read. An OK read later in
                            // the same pass still clears its flag.
                            if (CRLFProtocol.Error() || TimerToReceiveMsg.ElapsedMilliseconds > 100)
                            {
                                //Comm error or timeout
                                timeout = true;
                            }

                            do
                            {
                                ans = CRLFProtocol.getMessage();
                                if (ans != null && ans.Length > 0)
                                {
                                    TimerToReceiveMsg.Restart();

                                    if (ans == "ERRO!")
                                    {
                                        //Device answered with error
                                        timeout = true;
                                    }
                                    else if (ans == "OK")
                                    {
                                        bError = false;
                                        //Received sucess
                                        timeout = true;

                                        // Only an OK clears the command's flag. GO, PAUSE and STOP
                                        // also update Regulating here.
                                        switch (OtherRequest)
                                        {
                                            case eOtherRequest.eCONFIGURATION:
                                                requestFlags &= ~FLAG_CONFIGURATION;
                                                break;
                                            case eOtherRequest.eSET_PRESSURE:
                                                requestFlags &= ~FLAG_SET_PRESSURE;
                                                break;
                                            case eOtherRequest.eGO:
                                                requestFlags &= ~FLAG_GO;
                                                Regulating = true;
                                                break;
                                            case eOtherRequest.ePAUSE:
                                                requestFlags &= ~FLAG_PAUSE;
                                                Regulating = false;
                                                break;
                                            case eOtherRequest.eSTOP:
                                                requestFlags &= ~FLAG_STOP;
                                                Regulating = false;
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        if (OtherRequest == eOtherRequest.eCONFIGURATION)
                                        {
                                            string[] strBuff = ans.Split(
                                            new char[] {
                                                '=',
                                                '_',
                                            });

                                            // As in the configuration step, "r=800" gives
                                            // Range 800.
                                            if (strBuff.Count() >= 2 && strBuff[0] == "r")
                                            {
                                                int r;
                                                if (int.TryParse(strBuff[1], out r))
                                                {
                                                    Range = (float)r;
                                                }
                                            }
                                        }
                                    }
                                }

                            } while (ans != null);

                            // The request moves back to the pressure poll once the wait has ended.
                            if (timeout)
                            {
                                RequestMState = eRequestMState.ePRESSURE;
                            }

                            // Retry counting is the same as in the pressure answer state.
                            if (CRLFProtocol.Error())
                            {
                                if (commRetry > 0)
                                {
                                    commRetry--;
                                }
                            }
                            else
                            {
                                commRetry = MAX_COMM_RETRY;
                            }
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        //--------------------------------------------------------------
        public override float Setpoint
        {
            get
            {
                return base.Setpoint;
            }
            // Ignored unless connected. While earlier commands are pending, it waits at most until
            // 500 ms after the last queued command, then queues the new value and a GO. Go waits
            // again, because it now sees FLAG_SET_PRESSURE, and it returns once the set-pressure
            // OK clears that flag or 500 ms pass.
            set
            {
                if (ConnectionStatus == eConnectionStatus.eCONNECTED)
                {
                    //Wait old commands 
                    if ((requestFlags != 0))
                    {
                        //Wait if pending command
                        while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                        {
                            System.Threading.Thread.Sleep(10);                            
                        }                        
                    }
                    // eOTHER_MESSAGE reads base.Setpoint only when it sends the command, so a
                    // newer value stored before then is the one sent.
                    base.Setpoint = value;
                    requestFlags |= FLAG_SET_PRESSURE;
                    RequestTimer.Restart();
                    Go();
                }
            }
        }

        /// <summary>
        /// Uses the same wait-then-queue pattern as the Setpoint setter. The task sends "G", and an
        /// OK sets Regulating true.
        /// </summary>
        public override void Go()
        {
            if (ConnectionStatus == eConnectionStatus.eCONNECTED)            
            {
                //Wait old commands 
                if ((requestFlags != 0))
                {
                    //Wait if pending command
                    while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                    {
                        System.Threading.Thread.Sleep(10);                        
                    }                    
                }                
                requestFlags |= FLAG_GO;                
                RequestTimer.Restart();

            }
        }

        /// <summary>
        /// Queues "g"; an OK clears the flag and sets Regulating false.
        /// </summary>
        public override void Pause()
        {
            if (ConnectionStatus == eConnectionStatus.eCONNECTED)
            {                
                //Wait old commands 
                if ((requestFlags != 0))
                {
                    //Wait if pending command
                    while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                    {
                        System.Threading.Thread.Sleep(10);                        
                    }                    
                }                
                requestFlags |= FLAG_PAUSE;
                RequestTimer.Restart();
            }
        }

        /// <summary>
        /// Queues "s"; an OK clears the flag and sets Regulating false.
        /// </summary>
        public override void Stop()
        {
            if (ConnectionStatus == eConnectionStatus.eCONNECTED)
            {
                //Wait old commands 
                if ((requestFlags != 0))
                {
                    //Wait if pending command
                    while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                    {
                        System.Threading.Thread.Sleep(10);                      
                    }                    
                }                
                requestFlags |= FLAG_STOP;
                RequestTimer.Restart();               
            }
        }

        /// <summary>
        /// Queues a "c" query. In eOTHER_ANSWER, only the range in the reply is read back.
        /// </summary>
        public void GetConfigurations()
        {
            if (ConnectionStatus == eConnectionStatus.eCONNECTED)
            {
                //Wait old commands 
                if ((requestFlags != 0))
                {
                    //Wait if pending command
                    while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                requestFlags |= FLAG_CONFIGURATION;
                RequestTimer.Restart();
            }
        }

        /// <summary>
        /// Waits like the command methods, then returns true only when every queued command has
        /// been acknowledged. It returns false when not connected or when commands are still
        /// pending after the wait.
        /// </summary>
        private bool checkSuccess() {

            if (ConnectionStatus == eConnectionStatus.eCONNECTED)
            {
                if ((requestFlags != 0))
                {
                    //Wait if pending command
                    while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }

                if (requestFlags == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        //Calcular o limite alto de regulação
        private float regulatorHighLimit()
        {
            // Returns Setpoint plus the margin left after the comparisons below.
            float regulatorLimit = Setpoint * Tolerance;                           
            //Limita a tolerancia entre TOLERANCE_MIN e TOLERANCE_MAX
            if (regulatorLimit > MAX_REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                regulatorLimit = MAX_REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            else if (regulatorLimit < MAX_REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                regulatorLimit = MAX_REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            return Setpoint + regulatorLimit;           
        }

        //Calcular o limite baixo de regulação
        private float regulatorLowLimit()
        {
            // Mirrors regulatorHighLimit but subtracts the margin from Setpoint.
            float regulatorLimit = Setpoint * Tolerance;
            //Limita a tolerancia entre TOLERANCE_MIN e TOLERANCE_MAX
            if (regulatorLimit > MAX_REGULATOR_TOLERANCE* PressureSensor.Range)
            {
                regulatorLimit = MAX_REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            else if (regulatorLimit < MAX_REGULATOR_TOLERANCE * PressureSensor.Range)
            {
                regulatorLimit = MAX_REGULATOR_TOLERANCE * PressureSensor.Range;
            }
            return Setpoint - regulatorLimit;
        }

        //Checa se a pressão atual está dentro da tolerancia
        private bool checkRgulatorLimits()
        {
            // The band is inclusive at both ends. Example: a margin of 8000 around a Setpoint of
            // 500000 gives limits of 492000 and 508000, and a reading of 508000 still counts as
            // reached.
            float highLimit = regulatorHighLimit();
            float lowLimit = regulatorLowLimit();

            if (PressureSensor.Pressure >= lowLimit && PressureSensor.Pressure <= highLimit)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Reflects the last acknowledged GO, PAUSE or STOP, not the measured pressure.
        /// </summary>
        public bool isRegulating()
        {
            return Regulating;
        }

    }
}
