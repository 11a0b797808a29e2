/*
 * Drives a flow controller over a serial port from one background task that init starts and that
 * never exits. Every 10 ms the task first acts on a pending connect or disconnect request, then
 * steps a connection state machine (disconnected, setup, open, polling). While polling, it feeds
 * received bytes to a CR-framed protocol object and writes any outgoing text. It also alternates
 * between asking for a reading with "a" and sending one queued command. Caller threads and the
 * task share CommRequest, requestFlags, flowToSet and the public reading fields. Callers queue
 * commands by setting bits in requestFlags, and the task clears each bit once the device answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;

namespace DorsaTra
{
    /// <summary>
    /// Parsed readings are stored in device units times 1000, and flow is the smoothed mass-flow
    /// value that getValue, stability and the max/min tracking are built on.
    /// </summary>
    class cAlicatFlowControler : cInstrument
    {
        /// <summary>
        /// One port object is reused across every reconnect; only its PortName and line settings
        /// change, and only while it is closed.
        /// </summary>
        private SerialPort TheSerialPort;
        /// <summary>
        /// Created once by init and never ended, since its loop condition is constant.
        /// </summary>
        private Task TheTask;
        private Action TaskAction;
        /// <summary>
        /// The constructor sets CR framing; everything received passes through this object before
        /// it is parsed here.
        /// </summary>
        private cCRLFProtocol CRLFProtocol;

        /// <summary>
        /// Sequence of one polling exchange: ask for a reading, collect the answer, then optionally
        /// send one queued command and collect its answer.
        /// </summary>
        private enum eRequestMState
        {
            eFLOW = 0,
            eFLOW_ANSWER = 1,
            eOTHER_MESSAGE = 2,
            eOTHER_ANSWER = 3
        }

        /// <summary>
        /// Remembers which command is in flight, so its answer clears the matching bit in
        /// requestFlags.
        /// </summary>
        private enum eOtherRequest
        {
            eSET_FLOW = 0,
            eGO = 1,
            ePAUSE = 2,
            eSTOP = 3
        }
        
        /// <summary>
        /// Held in device units, after setFlow divides by 1000; the regulator limits multiply it
        /// back by 1000.
        /// </summary>
        private float flowToSet;
        /// <summary>
        /// Restarted whenever a command is queued; the command methods measure their 500 ms wait
        /// from that moment.
        /// </summary>
        private Stopwatch RequestTimer;


         /// <summary>
         /// One-shot request from a caller thread to the task; the task handles it on its next pass
         /// and resets it to eSTANDBY.
         /// </summary>
         enum eCommRequest
        {
            eSTANDBY = 0,
            eCONNECT,
            eDISCONECT
        }

        enum eCommunicationMSatate
        {
            eDISCONNECTED = 0,
            eSETUP,
            eOPEN,
            ePOLLING
        }

        /// <summary>
        /// Restarted when the port is opened; if the port is still not open 200 ms later, setup
        /// runs again.
        /// </summary>
        private Stopwatch TimerToOpen;
        /// <summary>
        /// Counts down on each exchange the protocol flags as an error and refills to
        /// MAX_COMM_RETRY on a clean one; at 0 the task goes back to setup.
        /// </summary>
        private int commRetry;
        /// <summary>
        /// Position in the sorted list of port names during auto-detect; -1 means no port has been
        /// picked yet.
        /// </summary>
        private int portIdx = -1;

        /// <summary>
        /// Cleared when setSerialPort is given a name and set again when it is given null.
        /// </summary>
        private bool AutoDetectPort = true;

        /// <summary>
        /// Both start at 0, so until resetMaxMin is called the range reported always includes 0,
        /// even if every flow is positive.
        /// </summary>
        private float MaxFlow;
        private float MinFlow;




        /// <summary>
        /// Sets the smoothing and stability parameters and prepares the timers and protocol, but
        /// opens nothing: the task and the first connect request come from init.
        /// </summary>
        public cAlicatFlowControler()
            : base()
        {
            // Tuning for the statistics that smooth the mass flow and that isStable queries.
            SignalStatistics.Alpha = 0.5;
            SignalStatistics.Order = 5;
            SignalStatistics.Window = 10;

            SignalStatistics.RateToConsiderStable = 0.015;
            SignalStatistics.DeltaToConsiderStable = 0.05;
            SignalStatistics.TimeToConsiderStable = 2000;


            TheSerialPort = new SerialPort();
            CRLFProtocol = new cCRLFProtocol();
            RequestMState = eRequestMState.eFLOW;

            CRLFProtocol.ProtocolMode = cCRLFProtocol.eProtocolMode.eCR;
            bActive = false;
            requestFlags = 0;

            RequestTimer = new Stopwatch();
            RequestTimer.Start();

            // Runs after the field initializer, so Regulating starts false despite its initializer
            // of true.
            Regulating = false;

            CommState = eCommunicationMSatate.eDISCONNECTED;

            TimerToOpen = new Stopwatch();
            TimerToOpen.Start();
        }    
        public override string getName()
        {
            return "Alicat Flow Controller";
        }
        /// <summary>
        /// bError starts true and is cleared only by a parsed mass-flow value or an acknowledged
        /// command, so this reports an error until the device has answered.
        /// </summary>
        public override bool Error()
        {
            return CRLFProtocol.Error() || bError;
        }
        /// <summary>
        /// A non-null name pins the port and turns auto-detect off; null only turns auto-detect
        /// back on and leaves the current connection alone, so the next setup pass picks a port.
        /// Any exception is swallowed, which leaves the method without reconnecting.
        /// </summary>
        public override void setSerialPort(string comName)
        {
            if (comName != null)
            {
                try
                {
                    // Captured before disconnect, because afterwards isConnected reports the
                    // pending disconnect.
                    bool wasConnected = isConnected();
                    disconnect();
                    portIdx = -1;
                    AutoDetectPort = false;
                    // The task closes the port on its next pass; PortName cannot change while open.
                    for (int i = 0; i < 100 && TheSerialPort.IsOpen; i++) Thread.Sleep(10);
                    TheSerialPort.PortName = comName;
                    if (wasConnected)
                    {
                        connect();
                    }
                }
                catch { }
            }
            else
            {
                portIdx = -1;
                AutoDetectPort = true;
            }
        }
        /// <summary>
        /// bActive keeps repeated calls from starting a second task; connect still runs each time.
        /// </summary>
        public override void init()
        {
            if (bActive == false)
            {
                TaskAction = new Action(task);
                TheTask = new Task(TaskAction);
                TheTask.Start();
                bActive = true;
            }
            connect();
        }
        /// <summary>
        /// Only posts a request for the task, and does nothing before init has set bActive.
        /// </summary>
        public override void connect()
        {
            if (bActive && !isConnected())
            {
                CommRequest = cAlicatFlowControler.eCommRequest.eCONNECT;
            }
        }
        /// <summary>
        /// A pending request answers first, so the result reflects what was asked before the task
        /// has acted on it; otherwise every state except eDISCONNECTED counts as connected,
        /// including a setup that has found no port.
        /// </summary>
        public override bool isConnected()
        {
            if (CommRequest == cAlicatFlowControler.eCommRequest.eDISCONECT)
            {
                return false;
            }
            if (CommRequest == cAlicatFlowControler.eCommRequest.eCONNECT)
            {
                return true;
            }

            if (CommState == eCommunicationMSatate.eDISCONNECTED)
            {
                return false;
            }

            return true;
        }
        public override void disconnect()
        {
            if (bActive && isConnected())
            {
                CommRequest = cAlicatFlowControler.eCommRequest.eDISCONECT;
            }
        }

        public override bool isActive()
        {
            return bActive;
        }
        private void task()
        {
            while (!false)
            {
                // A connect request moves only a disconnected link to setup; if the link is
                // already set up or polling, the request is dropped.
                switch (CommRequest)
                {
                    case cAlicatFlowControler.eCommRequest.eCONNECT:
                        if (CommState == eCommunicationMSatate.eDISCONNECTED)
                        {
                            CommState = cAlicatFlowControler.eCommunicationMSatate.eSETUP;
                        }
                        CommRequest = cAlicatFlowControler.eCommRequest.eSTANDBY;
                        break;

                    case cAlicatFlowControler.eCommRequest.eDISCONECT:
                        CommState = cAlicatFlowControler.eCommunicationMSatate.eDISCONNECTED;
                        CommRequest = cAlicatFlowControler.eCommRequest.eSTANDBY;
                        break;

                    case cAlicatFlowControler.eCommRequest.eSTANDBY:
                        break;

                    default:
                        CommRequest = cAlicatFlowControler.eCommRequest.eSTANDBY;
                        break;
                }
                switch (CommState)
                {
                    // Repeats on every pass while disconnected, so the port stays closed and Error
                    // stays true.
                    case eCommunicationMSatate.eDISCONNECTED:
                        if (TheSerialPort.IsOpen)
                        {
                            TheSerialPort.Close();
                        }
                        bError = true;
                        break;

                    // Closes and reopens the port at 115200 baud, 8N1. In auto-detect mode each
                    // pass tries the next name in the sorted list.
                    case eCommunicationMSatate.eSETUP:
                        try
                        {
                            if (TheSerialPort.IsOpen)
                            {
                                TheSerialPort.Close();
                            }
                            if (AutoDetectPort)
                            {
                                try
                                {
                                    // Sorting keeps the rotation order stable. For example, with
                                    // ports COM1, COM3 and COM4 and portIdx 1, this pass uses
                                    // index 2 (COM4), and the next failed pass wraps to index 0
                                    // (COM1).
                                    List<string> portNames = new List<string>(SerialPort.GetPortNames());
                                    if(portNames.Count>0)
                                    {
                                        portNames.Sort();

                                        if (portIdx < 0)
                                        {
                                            portIdx = 0;
                                        }
                                        else
                                        {
                                            portIdx++;
                                        }
                                        if (portIdx >= portNames.Count)
                                        {
                                            portIdx = 0;
                                        }
                                        TheSerialPort.PortName = portNames[portIdx];
                                    }
                                    else
                                    {
                                        // With no ports present nothing is opened and the state
                                        // stays eSETUP, so the search repeats on the next pass.
                                        portIdx = -1;
                                    }
                                    
                                }
                                catch
                                {
                                    portIdx = -1;
                                }
                            }
                            // In manual mode the port set by setSerialPort is opened even though
                            // portIdx is -1.
                            if (portIdx >= 0 || !AutoDetectPort)
                            {
                                TheSerialPort.BaudRate = 115200;
                                TheSerialPort.DataBits = 8;
                                TheSerialPort.Parity = Parity.None;
                                TheSerialPort.StopBits = StopBits.One;
                                TheSerialPort.Open();
                                commRetry = MAX_COMM_RETRY;
                                CommState = eCommunicationMSatate.eOPEN;
                                TimerToOpen.Restart();
                            }

                        }
                        catch { }

                        break;

                    case eCommunicationMSatate.eOPEN:
                        if (TheSerialPort.IsOpen)
                        {
                            CommState = eCommunicationMSatate.ePOLLING;
                        }
                        else
                        {
                            if(TimerToOpen.ElapsedMilliseconds > 200)
                            {
                                CommState = eCommunicationMSatate.eSETUP;
                            }
                        }
                        break;

                    case eCommunicationMSatate.ePOLLING:
                        // A failed read or write (an unplugged adapter) counts as three failed
                        // exchanges, and the link reads as in error until a reading parses again.
                        try
                        {
                            communicationPoll();
                        }
                        catch
                        {
                            bError = true;
                            commRetry = 0;
                        }
                        // After MAX_COMM_RETRY consecutive error exchanges, setup runs again and,
                        // in auto-detect mode, moves on to the next port.
                        if (commRetry == 0)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        break;

                }
                // Paces the loop; each pass advances the request state machine by at most one
                // step.
                Thread.Sleep(10);



            }
        }

        
        /// <summary>
        /// Drains every byte that is available now into the protocol, ending with one poll(-1) when
        /// none remain. It then writes the protocol's pending outgoing text and advances
        /// RequestMState by one step. The protocol is never given the port, so text passed to
        /// sendMessage reaches the wire through getMessageToSend on a later pass.
        /// </summary>
        private void communicationPoll()
        {
            int c = -1;
            
            if (TheSerialPort.IsOpen)
            {
                do
                {
                    if (TheSerialPort.BytesToRead > 0)
                    {
                        c = TheSerialPort.ReadByte();
                    }
                    else
                    {
                        c = -1;
                    }
                    CRLFProtocol.poll(c);
                } while (c >= 0 && TheSerialPort.IsOpen);

                string toSend = CRLFProtocol.getMessageToSend();
                if (toSend != null)
                {
                    if (toSend.Length > 0)
                    {
                        TheSerialPort.Write(toSend);
                    }
                }
            }
            else
            {
                bError = true;
            }
        
            switch (RequestMState)
            {
                case eRequestMState.eFLOW:
                    CRLFProtocol.sendMessage("a");
                    RequestMState = eRequestMState.eFLOW_ANSWER;
                    break;

                case eRequestMState.eFLOW_ANSWER:
                    // Queued lines are read only after the protocol stops waiting for an answer.
                    if (CRLFProtocol.isWaitingAnswer() == false)
                    {
                        string m;
                        // Drains every queued line; when several readings are queued, each
                        // overwrites the fields, so the last good one wins.
                        do
                        {
                            m = CRLFProtocol.getMessage();
                            if (m != null)
                            {
                                if (m.Length > 0)
                                {
                                    // By the assignments below, field 1 is absolute pressure,
                                    // field 2 temperature, field 3 volumetric flow, field 4 mass
                                    // flow and field 5 setpoint; extra fields are ignored.
                                    string[] data = m.Split(new char[] { '=', '_', ' ' });

                                    if (data[0] == "A")
                                    {
                                        if (data.Count() >= 6)
                                        {
                                            float f;

                                            // Values are parsed with the device's '.' as the
                                            // decimal mark, whatever the current culture.
                                            if (float.TryParse(data[1], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                                            {
                                                absolutePressure = f;
                                            }

                                            if (float.TryParse(data[2], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                                            {
                                                temperature = f;
                                            }

                                            if (float.TryParse(data[3], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                                            {
                                                // Scaled by 1000, so a device value of 1.25 is
                                                // stored as 1250.
                                                f = f * 1000.0f;
                                                volumetricFlow = f;
                                            }

                                            // Only this column clears bError and feeds the
                                            // smoothed flow; a line whose mass-flow field does not
                                            // parse leaves Error true.
                                            if (float.TryParse(data[4], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                                            {
                                                f = f * 1000.0f;
                                                SignalStatistics.Add(f);
                                                flow =  (float)SignalStatistics.Average;
                                                if(flow>MaxFlow)
                                                {
                                                    MaxFlow = flow;
                                                }
                                                if(flow<MinFlow)
                                                {
                                                    MinFlow = flow;
                                                }
                                                bError = false;
                                            }
                                            if (float.TryParse(data[5], NumberStyles.Float, CultureInfo.InvariantCulture, out f))
                                            {
                                                f = f * 1000.0f;
                                                setpoint = f;
                                            }
                                        }
                                    }
                                }
                            }
                        }while(m != null);
                        // Refilling on every clean exchange means only consecutive errors can
                        // bring the count to 0.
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
                        // A queued command gets a turn only after a reading, so readings and
                        // commands alternate.
                        if (requestFlags != 0)
                        {
                            RequestMState = eRequestMState.eOTHER_MESSAGE;
                        }
                        else
                        {

                            RequestMState = eRequestMState.eFLOW;
                        }
                    }

                    break;

                

                // One command per turn, in fixed priority: set flow, then go, then pause, then
                // stop.
                case eRequestMState.eOTHER_MESSAGE:
                    if ((requestFlags & FLAG_SET_FLOW) != 0)
                    {
                        // Formatting follows the current culture, so the comma is replaced: 1.5
                        // formats as "AS1,5" under a comma-decimal culture and is sent as "AS1.5".
                        string mess = string.Format("AS{0}", flowToSet);
                        mess = mess.Replace(',', '.');
                        CRLFProtocol.sendMessage(mess);
                        OtherRequest = eOtherRequest.eSET_FLOW;
                        RequestMState = eRequestMState.eOTHER_ANSWER;
                    }
                    else if ((requestFlags & FLAG_GO) != 0)
                    {
                        CRLFProtocol.sendMessage(string.Format("AC"));
                        OtherRequest = eOtherRequest.eGO;
                        RequestMState = eRequestMState.eOTHER_ANSWER;
                    }
                    else if ((requestFlags & FLAG_PAUSE) != 0)
                    {
                        CRLFProtocol.sendMessage(string.Format("AHP"));
                        OtherRequest = eOtherRequest.ePAUSE;
                        RequestMState = eRequestMState.eOTHER_ANSWER;
                    }
                    else if ((requestFlags & FLAG_STOP) != 0)
                    {
                        CRLFProtocol.sendMessage(string.Format("AHC"));
                        OtherRequest = eOtherRequest.eSTOP;
                        RequestMState = eRequestMState.eOTHER_ANSWER;
                    }
                    else
                    {
                        // Reached when every flag was cleared in the meantime; polling resumes.
                        RequestMState = eRequestMState.eFLOW;
                    }
                    break;

                case eRequestMState.eOTHER_ANSWER:
                    if (CRLFProtocol.isWaitingAnswer() == false)
                    {
                        string m;
                        do
                        {
                            m = CRLFProtocol.getMessage();
                            if (m != null)
                            {
                                if (m.Length > 0)
                                {
                                    string[] data = m.Split(new char[] { '=', '_', ' ' });
                                    // A first field of "A" or "?" counts as the acknowledgement.
                                    // If no such line arrives, the bit stays set and the command
                                    // is sent again after the next reading.
                                    if (data[0] == "A" || data[0] == "?")
                                    {
                                        bError = false;
                                        switch (OtherRequest)
                                        {
                                            case eOtherRequest.eSET_FLOW:
                                                // The clear is a read-modify-write that races with
                                                // callers setting bits, hence the lock.
                                                lock (requestLock) requestFlags &= ~FLAG_SET_FLOW;
                                                break;

                                            case eOtherRequest.eGO:
                                                lock (requestLock) requestFlags &= ~FLAG_GO;
                                                Regulating = true;
                                                break;

                                            case eOtherRequest.ePAUSE:
                                                lock (requestLock) requestFlags &= ~FLAG_PAUSE;
                                                Regulating = false;
                                                break;

                                            case eOtherRequest.eSTOP:
                                                lock (requestLock) requestFlags &= ~FLAG_STOP;
                                                Regulating = false;
                                                break;
                                        }
                                    }
                                }
                            }
                        } while (m != null);

                        RequestMState = eRequestMState.eFLOW;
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
                    break;
            }
        }

        /// <summary>
        /// Takes the magnitude and divides by 1000, so -1500 is sent as "AS1.5". If a command is
        /// still pending, it blocks the caller until that command clears or until 500 ms have
        /// passed since the last one was queued, then queues regardless. Returning does not mean
        /// the device accepted the value; checkSuccess reports that.
        /// </summary>
        public void setFlow(float flow)
        {
            if (flow < 0)
            {
                flow = -flow;
            }
            flow = flow / 1000.0f;
            if (requestFlags != 0)
            {
                while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                {
                    Thread.Sleep(10);
                }
            }
            // A set-flow request that is still pending is replaced by this value, not queued
            // behind it.
            flowToSet = flow;
            lock (requestLock) requestFlags |= FLAG_SET_FLOW;

            RequestTimer.Restart();
        }

        /// <summary>
        /// Same wait-then-queue pattern as setFlow; once the device acknowledges, Regulating
        /// becomes true.
        /// </summary>
        public void go()
        {
            if (requestFlags != 0)
            {
                while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                {
                    Thread.Sleep(10);
                }
            }
            lock (requestLock) requestFlags |= FLAG_GO;

            RequestTimer.Restart();
        }
        /// <summary>
        /// Same pattern; the acknowledgement sets Regulating to false.
        /// </summary>
        public void pause()
        {
            if (requestFlags != 0)
            {
                while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                {
                    Thread.Sleep(10);
                }
            }
            lock (requestLock) requestFlags |= FLAG_PAUSE;

            RequestTimer.Restart();
        }
        /// <summary>
        /// Same pattern; the acknowledgement also sets Regulating to false.
        /// </summary>
        public void stop()
        {
            if (requestFlags != 0)
            {
                while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                {
                    Thread.Sleep(10);
                }
            }
            lock (requestLock) requestFlags |= FLAG_STOP;

            RequestTimer.Restart();
        }
        /// <summary>
        /// Uses the same bounded wait, then reports whether every queued command has been
        /// acknowledged, not only the most recent one.
        /// </summary>
        public bool checkSuccess()
        {
            if (requestFlags != 0)
            {
                while (RequestTimer.ElapsedMilliseconds < 500 && requestFlags != 0)
                {
                    Thread.Sleep(10);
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

        /// <summary>
        /// The band is 5% of the setpoint, clamped to 0.2..50 in flow units. For example, flowToSet
        /// 1.5 gives 1500 with 75 clamped to 50, so the limits are 1450..1550; flowToSet 0.002
        /// gives 2 with 0.1 raised to 0.2, so the limits are 1.8..2.2.
        /// </summary>
        private float regulatorHighLimit()
        {
            float tol = flowToSet * 1000 * REGULATOR_TOLERANCE;
            if(tol > MAX_REGULATOR_TOLERANCE)
            {
                tol = MAX_REGULATOR_TOLERANCE;
            }
            else if(tol<MIN_REGULATOR_TOLERANCE)
            {
                tol = MIN_REGULATOR_TOLERANCE;
            }
            return flowToSet*1000 + tol;
        }
        /// <summary>
        /// Mirror of regulatorHighLimit with the same clamped tolerance.
        /// </summary>
        private float regulatorLowLimit()
        {
            float tol = flowToSet * 1000 * REGULATOR_TOLERANCE;
            if (tol > MAX_REGULATOR_TOLERANCE)
            {
                tol = MAX_REGULATOR_TOLERANCE;
            }
            else if (tol < MIN_REGULATOR_TOLERANCE)
            {
                tol = MIN_REGULATOR_TOLERANCE;
            }
            return flowToSet * 1000 - tol;
        }
        /// <summary>
        /// Both bounds are inclusive, and the test uses the smoothed flow.
        /// </summary>
        private bool checkRgulatorLimits()
        {
            float hLimit = regulatorHighLimit();
            float lLimit = regulatorLowLimit();

            if (flow >= lLimit && flow <= hLimit)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool isRegulating()
        {
            return Regulating;
        }

        /// <summary>
        /// Bit mask of queued commands, one FLAG_ constant each; zero means nothing is pending.
        /// </summary>
        private uint requestFlags;
        // Callers set flags while the task clears them: each change is made under this lock.
        private readonly object requestLock = new object();
        private const uint FLAG_SET_FLOW = 1;
        private const uint FLAG_GO = 2;
        private const uint FLAG_PAUSE = 4;
        private const uint FLAG_STOP = 8;
        private eRequestMState RequestMState;
        private eOtherRequest OtherRequest;

        /// <summary>
        /// Written by the task thread and read by other threads without a lock.
        /// </summary>
        public float absolutePressure;
        public float temperature;
        public float volumetricFlow;
        public float flow;
        public float setpoint;



        private const float REGULATOR_TOLERANCE = 0.05f;
        private const float MAX_REGULATOR_TOLERANCE = 50f;
        private const float MIN_REGULATOR_TOLERANCE = 0.2f;
        private const int MAX_COMM_RETRY = 3;

        private bool Regulating = true;

        public override double getRaw()
        {
            return SignalStatistics.Average;
        }

        /// <summary>
        /// When a calibration is set, its error at the current flow is subtracted; otherwise the
        /// smoothed flow is returned as it is.
        /// </summary>
        public override double getValue()
        {
            if (StdCalibration != null)
            {
                double stdError = StdCalibration.getError(flow);
                return flow - stdError;
            }
            else
            {
                return flow;
            }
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
        /// Both ends collapse to the current flow, so tracking restarts from this reading.
        /// </summary>
        public override void resetMaxMin()
        {
            MaxFlow = flow;
            MinFlow = flow;
        }

        /// <summary>
        /// While regulating, the flow must be both steady and inside the setpoint band; otherwise
        /// steadiness alone decides.
        /// </summary>
        public bool isStable()
        {
            if (Regulating)
            {
                return SignalStatistics.StableByMaxMinRate && checkRgulatorLimits();
            }
            else
            {
                return SignalStatistics.StableByMaxMinRate;
            }
        }

        private bool bActive;
        /// <summary>
        /// Starts true so that Error reports a fault until the first good answer arrives.
        /// </summary>
        private bool bError = true;
        private eCommRequest CommRequest;
        private eCommunicationMSatate CommState;
    }
}
