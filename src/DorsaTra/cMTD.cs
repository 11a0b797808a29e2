/*
 * Talks to a measuring device over a serial port. A background loop picks and opens a port, moves
 * the device from 19200 to 115200 baud with a text handshake, and then keeps polling flow and raw
 * readings through cTexNET. Those readings are averaged by SignalStatistics and RawStatistics.
 * Every public settings reader or writer runs on the caller's thread and reaches the device only
 * through the shared NewRequest slot and the RequestStatus handshake: wait until the slot is free,
 * fill NewRequest, raise eNEW_REQUEST, spin until eSUCCESS or eFAIL, then read the reply from
 * NewRequest. init must run first, since every exchange returns false while the object is
 * inactive.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace DorsaTra
{
    /// <summary>
    /// Used from two threads. The task loop started by init owns the serial port and cTexNET. The
    /// public request methods only write NewRequest and RequestStatus and then wait. The two sides
    /// coordinate only through the order in which RequestStatus values are set.
    /// </summary>
    public class cMTD : cInstrument
    {
        public cSignalStatistics  StatisticsValue { get; set; }

        /// <summary>
        /// Starts true and is cleared only by a valid flow or raw reading or a successful request.
        /// The closed state, failed opens, lost answers and mismatched answers all set it again.
        /// poll also reads it to fail a request that has not been sent yet.
        /// </summary>
        private bool bError = true;
        public override bool Error()
        {
            return bError;
        }

        /// <summary>
        /// Created once and reused throughout. The handshake closes and reopens this same object at
        /// two baud rates, and setSerialPort renames it only after disconnecting.
        /// </summary>
        private SerialPort TheSerialPort;

        private Task TheTask;
        /// <summary>
        /// The loop's only exit condition; in this class only the finalizer sets it.
        /// </summary>
        private bool TaskEnd;
        private Action TaskAction;

        /// <summary>
        /// Created by the first init and used only on the task thread, from poll.
        /// </summary>
        private cTexNET TexNET;
        /// <summary>
        /// The single shared request slot. A caller replaces it with a fresh message before raising
        /// eNEW_REQUEST. On success the loop overwrites its Msg and Length with the reply, so
        /// callers read their results from here.
        /// </summary>
        private cTexNET.cMessage NewRequest;
        /// <summary>
        /// Set by disconnect so that the loop's next pass forces eCLOSED, even if the loop had
        /// already moved the mode on. The closed state clears it, and so does connect.
        /// </summary>
        private bool bDisconnect;

        /// <summary>
        /// Counts down failed opens. Starting from 3, the first three failures leave 2, 1 and 0.
        /// The fourth failure resets it to 3 and sends the loop back to eSETUP.
        /// </summary>
        private int portOpenRetry = 3;

        /// <summary>
        /// Written by the task thread after each reading. flow holds the flow average, raw the raw
        /// average, and temperature comes from whichever flow or raw reply arrived last. MaxFlow
        /// and MinFlow start at 0 until resetMaxMin seeds them.
        /// </summary>
        public float flow;
        public float temperature;
        public float raw;
        public float MaxFlow;
        public float MinFlow;

        /// <summary>
        /// Index into the sorted port names during auto-detection. -1 means no port has been
        /// chosen, so the next setup starts at the first name.
        /// </summary>
        private int portIdx = -1;
        /// <summary>
        /// Cleared when setSerialPort is given a name and set again when it is given null.
        /// </summary>
        private bool AutoDetectPort = true;

        /// <summary>
        /// The last raw value exactly as received, before it is added to RawStatistics.
        /// </summary>
        public float notFilteredRaw;

        /// <summary>
        /// Only sets up state; no thread starts and no port opens until init.
        /// localStandarizationValue starts at 1 and localOffsetValue at 0, so getValue with the
        /// bypass on returns the flow unchanged until curve settings are read or written.
        /// </summary>
        public cMTD()
        {
            // Both statistics objects get the same alpha, order and window, and differ only in the
            // three stability thresholds.
            SignalStatistics.Alpha = 0.8;
            SignalStatistics.Order = 10;
            SignalStatistics.Window = 10;
            SignalStatistics.DeltaToConsiderStable = 10;
            SignalStatistics.RateToConsiderStable = 0.01;
            SignalStatistics.TimeToConsiderStable = 200;

            RawStatistics.Alpha = 0.8;
            RawStatistics.Order = 10;
            RawStatistics.Window = 10;
            RawStatistics.DeltaToConsiderStable = 1000;
            RawStatistics.RateToConsiderStable = 100;
            RawStatistics.TimeToConsiderStable = 200;

            TheSerialPort = new SerialPort();

            // The cycle starts with a flow read, no caller request is pending, and the loop idles
            // in eCLOSED until connect is called.
            RequestMState = eRequestMState.eFLOW;
            bActive = false;

            RequestStatus = eRequestStatus.eSTANDBY;
            SerialMode = eSerialMode.eCLOSED;

            bBypassStandarization = false;

            localStandarizationValue = 1;
            localOffsetValue = 0;
        }

        /// <summary>
        /// Raises TaskEnd to end the loop and disposes the task only once it has completed, because
        /// disposing a Task that has not finished throws.
        /// </summary>
        ~cMTD()
        {
            if (TheTask != null)
            {
                if (TheTask.Status == TaskStatus.Running)
                {
                    TaskEnd = true;
                    // The task holds this object, so it still runs only at runtime shutdown, when
                    // its thread no longer runs: the wait is bounded.
                    TheTask.Wait(100);
                }
                if (TheTask.IsCompleted)
                    TheTask.Dispose();
            }
        }
        
        public override string getName()
        {
            return "MTD";
        }

        /// <summary>
        /// Set once by init after the loop starts and never cleared in this class. connect and
        /// every public exchange check it first.
        /// </summary>
        private bool bActive;
        private bool bBypassStandarization;
        /// <summary>
        /// Copies of the device's standardization factor and zero from the last successful
        /// SetCurveConfig or getCurveConfig. getValue uses them to undo standardization when the
        /// bypass is on.
        /// </summary>
        private double localStandarizationValue;
        private double localOffsetValue;
        /// <summary>
        /// When true, getValue maps the flow back through the stored zero and factor before
        /// calibration is applied.
        /// </summary>
        public bool BypassStandarization
        {
            get
            {
                return bBypassStandarization;
            }
            set
            {
                bBypassStandarization = value;
            }
        }

        /// <summary>
        /// Given a name, it fixes the port and turns auto-detection off. Given null, it turns
        /// auto-detection back on from the first sorted name but neither closes nor reconnects the
        /// current port.
        /// </summary>
        public override void setSerialPort(string comName)
        {
            if (comName != null)
            {
                try
                {
                    // The state is read before disconnect clears it, and it decides below whether
                    // to reconnect.
                    bool connected = isConnected();
                    // The port has to be closed first, because SerialPort refuses a new PortName
                    // while the port is open.
                    disconnect();
                    // Clearing the index means a later return to auto-detection starts again at
                    // the first name.
                    portIdx = -1;
                    AutoDetectPort = false;
                    TheSerialPort.PortName = comName;
                    // Reconnecting restarts from eSETUP, which keeps this name because
                    // auto-detection is now off.
                    if (connected)
                        connect();

                }
                catch
                {
                }
            }
            else
            {
                // Only the selection rules change here. The new rule takes effect the next time
                // the loop passes through eSETUP, after a connect or a failure.
                portIdx = -1;
                AutoDetectPort = true;
            }
        }

        /// <summary>
        /// The first call creates the cTexNET framer and starts the loop; later calls skip that
        /// step. Every call ends in connect, so init is also how talking starts after construction.
        /// </summary>
        public override void init()
        {
            if (!bActive)
            {
                TexNET = new cTexNET();
                TaskAction = new Action(task);
                TheTask = new Task(TaskAction);
                TaskEnd = false;
                TheTask.Start();
                bActive = true;
            }
            connect();                
        }

        /// <summary>
        /// Restarts the link from port selection. Before init it only clears bDisconnect, because
        /// the mode change needs an active loop.
        /// </summary>
        public override void connect()
        {
            bDisconnect = false;
            if (bActive)
            {
                SerialMode = eSerialMode.eSETUP;
                // The retry budget is refilled and both averages are reset, so samples from an
                // earlier link do not mix into the new averages.
                portOpenRetry = 3;
                SignalStatistics.Reset();
                RawStatistics.Reset();
            }
        }

        /// <summary>
        /// True in every mode except eCLOSED, including port selection and the handshake. It shows
        /// that a link attempt is under way; Error shows whether readings are arriving.
        /// </summary>
        public override bool isConnected()
        {
            return bActive && SerialMode != eSerialMode.eCLOSED;
        }

        /// <summary>
        /// Closes the port from the caller's thread, then marks the loop to enter eCLOSED, where
        /// any pending request is failed.
        /// </summary>
        public override void disconnect()
        {
            if (bActive) 
            {
                if( TheSerialPort.IsOpen )
                    TheSerialPort.Close();
            }
            bDisconnect = true;
            SerialMode = eSerialMode.eCLOSED;
        }
        public override bool isActive()
        {
            return bActive;
        }

        /// <summary>
        /// Link states in the order the loop walks them. Closed idles, setup picks a port, and the
        /// next state opens at 19200 baud and sends the switch text. The wait state lets that text
        /// drain, eOPEN_TEXNET reopens at 115200 and sends the text again, and eTEXNET polls.
        /// </summary>
        private enum eSerialMode
        {
            eCLOSED,
            eSETUP,
            eOPEN_SENSIRION,
            eWAIT_SEND_TEXTNET,
            eOPEN_TEXNET,
            eTEXNET
        }

        private eSerialMode SerialMode;
        /// <summary>
        /// Written by both threads. A caller sets eNEW_REQUEST, the loop moves it to eWAITTING and
        /// then to eSUCCESS or eFAIL. Callers wait only while it is eNEW_REQUEST or eWAITTING, so
        /// eSTANDBY, eSUCCESS and eFAIL all mean the slot is free.
        /// </summary>
        private eRequestStatus RequestStatus;
        private eRequestMState RequestMState;

        private enum eRequestStatus
        {
            eSTANDBY,
            eNEW_REQUEST,
            eWAITTING,
            eSUCCESS,
            eFAIL
        }

        /// <summary>
        /// Steps of the poll cycle. Each send state issues one request and moves to its answer
        /// state, which waits until cTexNET stops waiting. A caller's request is fitted in only
        /// after a raw answer, so the order is flow, raw, an optional caller request, then flow
        /// again.
        /// </summary>
        private enum eRequestMState
        {
            eFLOW,
            eFLOW_ANSWER,
            eRAW,
            eRAW_ANSWER,
            eUSER_REQUEST,
            eUSER_ANSWER
        }

        /// <summary>
        /// Runs on the background task until TaskEnd is set. Each pass advances the link state
        /// machine by one step, with a 10 ms pause between passes, so other threads can change the
        /// mode fields between steps.
        /// </summary>
        private void task()
        {
            while (!TaskEnd)
            {
                // Checked before the switch, so a disconnect overrides whatever state the loop was
                // in.
                if (bDisconnect) SerialMode= eSerialMode.eCLOSED;
                switch (SerialMode)
                {
                    // Idle state. It keeps the port closed, marks an error, and fails any caller
                    // request still pending, so waiting callers return false instead of spinning.
                    case eSerialMode.eCLOSED:
                        if (TheSerialPort.IsOpen) TheSerialPort.Close();
                        bError = true;
                        // Cleared here so that a later connect can move the loop out of this
                        // state.
                        bDisconnect = false;
                        if ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING) )
                        {
                            RequestStatus = eRequestStatus.eFAIL;
                        }
                        break;
                    case eSerialMode.eSETUP:
                        if (TheSerialPort.IsOpen) TheSerialPort.Close();
                        // With auto-detection on, each pass through setup moves to the next port
                        // in sorted order and wraps around. For example, with three ports and
                        // portIdx 2, the index becomes 3, wraps to 0, and the first name is tried.
                        // With auto-detection off, the port keeps the name set by setSerialPort.
                        if (AutoDetectPort)
                        {
                            try
                            {
                                List<String> ports = new List<string>(SerialPort.GetPortNames());
                                if (ports.Count > 0)
                                {
                                    // Sorting keeps the index meaningful from one setup to the
                                    // next, since GetPortNames returns names in no set order.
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
                                    // -1 marks that no port was found; the open state then makes
                                    // no attempt.
                                    portIdx = -1;
                                }
                            }
                            catch
                            {
                                portIdx = -1;
                            }
                        }

                        // The mode moves on even when no port was found; the open state checks
                        // portIdx before trying.
                        SerialMode = eSerialMode.eOPEN_SENSIRION;
                        break;

                    // First half of the handshake: open at 19200 baud and send the switch text.
                    // The 200 ms pause comes before each open attempt in this state.
                    case eSerialMode.eOPEN_SENSIRION:
                        // An attempt needs a port chosen by auto-detection, unless a fixed name is
                        // in use.
                        if ((portIdx >= 0) || !AutoDetectPort)
                        {
                            if (!TheSerialPort.IsOpen)
                            {
                                Thread.Sleep(200);
                                try
                                {
                                    TheSerialPort.BaudRate = 19200;
                                    TheSerialPort.Open();
                                }
                                catch
                                {
                                    bError = true;
                                    // After the fourth failed open in a row the loop returns to
                                    // setup, which under auto-detection moves on to the next port.
                                    if (portOpenRetry == 0)
                                    {
                                        portOpenRetry = 3;
                                        SerialMode = eSerialMode.eSETUP;
                                    }
                                    else portOpenRetry--;
                                }
                            }
                            else TheSerialPort.Close();

                            // If the port was already open, it was closed just above instead, so
                            // only a port opened on this pass sends the text. The next pass then
                            // reopens it at the rate set here.
                            if (TheSerialPort.IsOpen)
                            {
                                TheSerialPort.Write("texnet\r\n");
                                SerialMode = eSerialMode.eWAIT_SEND_TEXTNET;
                            }
                        }
                        break;

                    // Waits until the output buffer is empty, so the switch text has fully left at
                    // 19200 baud before the port is closed and reopened at the other rate.
                    case eSerialMode.eWAIT_SEND_TEXTNET:
                        if (TheSerialPort.BytesToWrite == 0)
                        {
                            TheSerialPort.Close();
                            portOpenRetry = 3;
                            SerialMode = eSerialMode.eOPEN_TEXNET;
                        }
                        break;

                    // Second half of the handshake: reopen at 115200 baud and send the same text
                    // at that rate. Failures follow the same four-attempt rule as the first half,
                    // without the 200 ms pause.
                    case eSerialMode.eOPEN_TEXNET:
                        if (!TheSerialPort.IsOpen)
                        {
                            try
                            {
                                TheSerialPort.BaudRate = 115200;
                                TheSerialPort.Open();
                            }
                            catch
                            {
                                bError = true;
                                if (portOpenRetry == 0)
                                {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                }
                                else portOpenRetry--;
                            }
                        }
                        else TheSerialPort.Close();

                        if (TheSerialPort.IsOpen)
                        {
                            TheSerialPort.Write("texnet\r\n");
                            SerialMode = eSerialMode.eTEXNET;
                        }
                        break;
                    // Running state: each pass does one poll. If the port has closed, the loop
                    // marks an error and restarts from setup.
                    case eSerialMode.eTEXNET:
                        if (!TheSerialPort.IsOpen)
                        {
                            portOpenRetry = 3;
                            SerialMode = eSerialMode.eSETUP;
                            bError = true;
                        }
                        else poll();
                        break;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Does one round of the protocol. It drains received bytes into cTexNET, writes out
        /// whatever cTexNET has ready, then advances the request cycle by one step. Read errors in
        /// the drain are swallowed; a lost answer is handled by the cycle, which restarts the link.
        /// </summary>
        private void poll()
        {
            // -1 stands for "no byte read" and ends the drain loop.
            int c = -1;
            try
            {
                if (TheSerialPort.IsOpen)
                {
                    // Each pass hands cTexNET the byte or -1, runs its processing and writes any
                    // bytes it produced. This is done in the finally block, so it happens even
                    // when the read throws. The loop stops at the first pass without a byte, so
                    // with nothing received cTexNET is still called once with -1.
                    do
                    {
                        try
                        {
                            if (TheSerialPort.BytesToRead > 0)
                            {
                                c = TheSerialPort.ReadByte();
                            }
                            else
                            {
                                c = -1;
                            }
                        }
                        catch
                        {
                            c = -1;
                        }
                        finally
                        {
                            TexNET.messagePoll(c);
                            TexNET.process();
                            byte[] data = TexNET.getDataToSend();
                            if ((data != null) && (data.Length > 0))
                            {
                                TheSerialPort.Write(data, 0, data.Length);
                                TexNET.dataSent();
                            }
                        }
                    } while ((c >= 0) && TheSerialPort.IsOpen);
                }
            }
            catch
            { }

            // A request raised while bError is set fails here without being sent. After a connect,
            // exchanges therefore return false until a good reading has cleared the flag.
            if (bError && (RequestStatus == eRequestStatus.eNEW_REQUEST))
            {
                RequestStatus = eRequestStatus.eFAIL;
            }

            // The cycle advances only while the port is open; otherwise the loop's next pass sees
            // the closed port and restarts.
            if (TheSerialPort.IsOpen)
            {
                switch (RequestMState)
                {
                    // default shares the eFLOW branch, so any unexpected state restarts the cycle
                    // with a flow request.
                    default:
                    case eRequestMState.eFLOW:
                        TexNET.sendRequest(cMTDOpcodes.OPC_READ_FLOW, null);
                        RequestMState = eRequestMState.eFLOW_ANSWER;
                        break;
                    case eRequestMState.eFLOW_ANSWER:
                        // Once cTexNET stops waiting, getAnswer either yields a reply or returns
                        // false, and false is handled as a lost link.
                        if (!TexNET.isWaitingAnswer())
                        {
                            byte Opcode;
                            byte[] Response;
                            int ResponseLength;
                            if (TexNET.getAnswer(out Opcode, out Response, out ResponseLength))
                            {
                                // The reply must hold two four-byte floats: flow at byte 0 and
                                // temperature at byte 4. A reply with another opcode or fewer
                                // bytes is dropped without setting an error, and the cycle moves
                                // on.
                                if ((Opcode == cMTDOpcodes.OPC_READ_FLOW) && (ResponseLength >= 8))
                                {
                                    float localFlow = BitConverter.ToSingle(Response, 0);

                                    // The sample goes into the statistics, and the published flow
                                    // is their Average rather than the sample itself.
                                    SignalStatistics.Add(localFlow);

                                    flow = (float)SignalStatistics.Average;

                                    // The extremes follow the averaged flow, not single samples.
                                    if (flow > MaxFlow)
                                    {
                                        MaxFlow = flow;
                                    }

                                    if (flow < MinFlow)
                                    {
                                        MinFlow = flow;
                                    }

                                    temperature = BitConverter.ToSingle(Response, 4);
                                    bError = false;
                                }
                            }
                            else if (SerialMode != eSerialMode.eCLOSED)
                            {
                                // A missing answer sends the link back to port setup, unless a
                                // disconnect has already closed it, so a silent device leads to a
                                // fresh handshake.
                                portOpenRetry = 3;
                                SerialMode = eSerialMode.eSETUP;
                                bError = true;
                            }

                            // The cycle moves to the raw read whatever happened to the flow
                            // answer.
                            RequestMState = eRequestMState.eRAW;
                        }
                        break;
                    case eRequestMState.eRAW:
                        TexNET.sendRequest(cMTDOpcodes.OPC_READ_RAW, null);
                        RequestMState = eRequestMState.eRAW_ANSWER;
                        break;
                    case eRequestMState.eRAW_ANSWER:
                        if (!TexNET.isWaitingAnswer())
                        {
                            byte Opcode;
                            byte[] Response;
                            int ResponseLength;
                            if (TexNET.getAnswer(out Opcode, out Response, out ResponseLength))
                            {
                                // Same layout as the flow reply: raw value at byte 0 and
                                // temperature at byte 4, so both reads refresh temperature.
                                if ((Opcode == cMTDOpcodes.OPC_READ_RAW) && (ResponseLength >= 8))
                                {
                                    notFilteredRaw = BitConverter.ToSingle(Response, 0);

                                    RawStatistics.Add(notFilteredRaw);

                                    raw = (float)RawStatistics.Average;
                                    temperature = BitConverter.ToSingle(Response, 4);
                                    bError = false;
                                }
                            }
                            else if (SerialMode != eSerialMode.eCLOSED)
                            {
                                portOpenRetry = 3;
                                SerialMode = eSerialMode.eSETUP;
                                bError = true;
                            }
                            // A caller request is picked up only here, after each flow and raw
                            // pair, so it can wait up to one full cycle before it is sent.
                            if (RequestStatus == eRequestStatus.eNEW_REQUEST)
                            {
                                RequestMState = eRequestMState.eUSER_REQUEST;
                            }
                            else
                            {
                                RequestMState = eRequestMState.eFLOW;
                            }
                        }
                        break;
                    case eRequestMState.eUSER_REQUEST:
                        // The eWAITTING status tells the caller that its request has gone out.
                        // From here only this loop may change NewRequest until the status becomes
                        // eSUCCESS or eFAIL. A request already failed (the link dropped since it
                        // was taken) is not sent.
                        if (RequestStatus == eRequestStatus.eNEW_REQUEST)
                        {
                            TexNET.sendRequest(NewRequest.Opcode, NewRequest.Msg);
                            RequestStatus = eRequestStatus.eWAITTING;
                            RequestMState = eRequestMState.eUSER_ANSWER;
                        }
                        else RequestMState = eRequestMState.eFLOW;
                        break;
                    // The reply succeeds only if its opcode matches the request's. Its bytes then
                    // replace NewRequest.Msg and its length is stored as a byte. Any other opcode,
                    // or no answer at all, fails the request and restarts the link.
                    case eRequestMState.eUSER_ANSWER:
                        if (!TexNET.isWaitingAnswer())
                        {
                            byte Opcode;
                            byte[] Response;
                            int ResponseLength;
                            if (TexNET.getAnswer(out Opcode, out Response, out ResponseLength))
                            {
                                if (Opcode == NewRequest.Opcode)
                                {
                                    NewRequest.Opcode = Opcode;
                                    NewRequest.Msg = Response;
                                    NewRequest.Length = (byte)ResponseLength;
                                    // The status is set after Msg and Length, so a caller that
                                    // sees eSUCCESS finds the reply already in place.
                                    RequestStatus = eRequestStatus.eSUCCESS;
                                    bError = false;
                                }
                                else
                                {
                                    RequestStatus = eRequestStatus.eFAIL;
                                    if (SerialMode != eSerialMode.eCLOSED)
                                    {
                                        portOpenRetry = 3;
                                        SerialMode = eSerialMode.eSETUP;
                                        bError = true;
                                    }

                                }
                            }
                            else
                            {
                                RequestStatus = eRequestStatus.eFAIL;
                                if (SerialMode != eSerialMode.eCLOSED)
                                {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                    bError = true;
                                }

                            }
                            // Whatever the outcome, the cycle goes back to flow reads.
                            RequestMState = eRequestMState.eFLOW;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Sends the positive or negative side's coefficients. The payload is the count in byte 0,
        /// zero as an Int32 in bytes 1 to 4, temperature as a float in bytes 5 to 8, then up to
        /// seven floats from byte 9. For example, three coefficients give 9 + 3 × 4 = 21 bytes,
        /// with the floats at 9, 13 and 17. Returns true only on eSUCCESS.
        /// </summary>
        public bool SetCoeficients(int zero, float temperature, float[] coefs, bool positive)
        {
            if (bActive)
            {
                // setLocked runs a full exchange of its own, so the slot is free again when it
                // returns. Its result does not stop the write.
                setLocked(false);

                // Waits for any other caller's request to finish before this one replaces
                // NewRequest.
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);
                int size = 0;

                // Coefficients past the seventh are not sent.
                if (coefs.Count() > 7)
                {
                    size = 7;
                }
                else
                {
                    size = coefs.Count();
                }

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[9 + (size * 4)];
                NewRequest.Msg[0] = (byte)size;       // First the length
                Buffer.BlockCopy(BitConverter.GetBytes(zero), 0, NewRequest.Msg, 1, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(temperature), 0, NewRequest.Msg, 5, 4);
                // The index starts at 2 so that (i × 4) + 1 gives byte 9 for the first
                // coefficient, right after the zero and temperature fields.
                for (int i = 2; i < size + 2; i++)
                {
                    Buffer.BlockCopy(BitConverter.GetBytes(coefs[i - 2]), 0, NewRequest.Msg, (i * 4) + 1, 4);
                }
                if (positive)
                {
                    NewRequest.Opcode = cMTDOpcodes.OPC_SET_POSITIVE_COEFS;
                }
                else
                {
                    NewRequest.Opcode = cMTDOpcodes.OPC_SET_NEGATIVE_COEFS;
                }

                NewRequest.Length = (byte)NewRequest.Msg.Length;

                // Raising eNEW_REQUEST hands NewRequest to the loop. From here the caller only
                // waits, in 10 ms steps with no timeout, until the loop sets eSUCCESS or eFAIL.
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }

            }
            return false;
        }


        /// <summary>
        /// Reads back the layout SetCoeficients writes. The request carries one zero byte. The
        /// count in reply byte 0 is capped at seven, and zero and temperature come from bytes 1 and
        /// 5. On failure, or when inactive, zero and temperature are 0 and coefs is null.
        /// </summary>
        public bool getCoeficients(out int zero, out float temperature, out float[] coefs, bool positive)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];

                if (positive)
                {
                    NewRequest.Opcode = cMTDOpcodes.OPC_GET_POSITIVE_COEFS;
                }
                else
                {
                    NewRequest.Opcode = cMTDOpcodes.OPC_GET_NEGATIVE_COEFS;
                }
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    zero = 0;
                    temperature = 0;
                    coefs = null;
                    return false;
                }
                // The cap keeps the array at seven entries or fewer, whatever count the reply
                // claims.
                int size = NewRequest.Msg[0];
                if (size > 7)
                    size = 7;
                coefs = new float[size];
                zero = BitConverter.ToInt32(NewRequest.Msg, 1);
                temperature = BitConverter.ToSingle(NewRequest.Msg, 5);
                for(int i = 2; i < size + 2; i++)
                {
                    coefs[i - 2] = BitConverter.ToSingle(NewRequest.Msg, (i * 4) + 1);
                }

                return true;
            }

            zero = 0;
            temperature = 0;
            coefs = null;

            return false;
        }

        /// <summary>
        /// Reads the linear curve in two pages, 0 and 1, each asking for up to 20 segments, and
        /// joins them in page order. Each page reply holds its count in byte 0 and 12-byte records
        /// from byte 2: A and B as floats, then the segment start as Int32. A page too short for
        /// its count adds nothing without failing the call. A failed exchange on either page
        /// returns null and false.
        /// </summary>
        public bool getInterpolation(out LinearInterpolation.cLinearPart[] LinearParts)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                List<LinearInterpolation.cLinearPart> LinearPartsList = new List<LinearInterpolation.cLinearPart>();

                for (int p = 0; p < 2; p++)
                {
                    NewRequest = new cTexNET.cMessage();
                    NewRequest.Msg = new byte[2];
                    NewRequest.Msg[0] = 20;
                    NewRequest.Msg[1] = (byte)p;
                    NewRequest.Opcode = cMTDOpcodes.OPC_GET_INTERPOLATION;
                    NewRequest.Length = (byte)NewRequest.Msg.Length;

                    RequestStatus = eRequestStatus.eNEW_REQUEST;
                    while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                        Thread.Sleep(10);

                    if (RequestStatus != eRequestStatus.eSUCCESS)
                    {
                        LinearParts = null;
                        return false;
                    }
                    int size = NewRequest.Msg[0];
                    int nextPart = NewRequest.Msg[1];
                    if (size > 20)
                        size = 20;
                    // The reply must hold the count's records plus the two header bytes; for
                    // example, 5 segments need 5 × 12 + 2 = 62 bytes.
                    if (NewRequest.Msg.Length >= Marshal.SizeOf(typeof(tInterpolCurve)) * size + 2)
                    {
                        tInterpolCurve curve;
                        for (var i = 0; i < size; i++)
                        {
                            // The literal 12 equals the record size checked above, since the
                            // struct has three four-byte fields.
                            curve = cSerializer.Deserialize<tInterpolCurve>(NewRequest.Msg, (12) * i + 2);
                            LinearPartsList.Add(new LinearInterpolation.cLinearPart(curve.coefA, curve.coefB, curve.begin));
                        }
                    }
                }

                LinearParts = LinearPartsList.ToArray();
                return true;
            }

            LinearParts = null;
            return false;
        }

        /// <summary>
        /// Same two-page scheme as the linear reader, with up to 15 segments a page and 16-byte
        /// records: A, B and C as floats, then the start as Int32.
        /// </summary>
        public bool getInterpolation(out QuadraticInterpolation.cQuadraticPart[] QuadraticParts)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                List<QuadraticInterpolation.cQuadraticPart> QuadraticPartsList = new List<QuadraticInterpolation.cQuadraticPart>();

                for (int p = 0; p < 2; p++)
                {
                    NewRequest = new cTexNET.cMessage();
                    NewRequest.Msg = new byte[2];
                    NewRequest.Msg[0] = 15;
                    NewRequest.Msg[1] = (byte)p;
                    NewRequest.Opcode = cMTDOpcodes.OPC_GET_INTERPOLATION_QUADRATIC;
                    NewRequest.Length = (byte)NewRequest.Msg.Length;

                    RequestStatus = eRequestStatus.eNEW_REQUEST;
                    while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                        Thread.Sleep(10);

                    if (RequestStatus != eRequestStatus.eSUCCESS)
                    {
                        QuadraticParts = null;
                        return false;
                    }
                    int size = NewRequest.Msg[0];
                    int nextPart = NewRequest.Msg[1];
                    if (size > 15)
                        size = 15;
                    if (NewRequest.Msg.Length >= Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) * size + 2)
                    {
                        tInterpolQuadraticCurve curve;
                        for (var i = 0; i < size; i++)
                        {
                            curve = cSerializer.Deserialize<tInterpolQuadraticCurve>(NewRequest.Msg, 16 * i + 2);
                            QuadraticPartsList.Add(new QuadraticInterpolation.cQuadraticPart(curve.coefA, curve.coefB, curve.coefC, curve.begin));
                        }
                    }
                }

                QuadraticParts = QuadraticPartsList.ToArray();
                return true;
            }

            QuadraticParts = null;
            return false;
        }


        /// <summary>
        /// Writes up to 40 segments in at most two pages of 20, each page sent as its own request.
        /// A page holds the count in byte 0, the page number in byte 1, and 12-byte records from
        /// byte 2. For example, 25 segments give page 0 with 20 records in 242 bytes and page 1
        /// with 5 records in 62 bytes. An empty array sends no page and returns true. The first
        /// failed page returns false.
        /// </summary>
        public bool setInterpolation(LinearInterpolation.cLinearPart[] LinearParts)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                // Pages needed, rounded up and capped at two: 25 segments give 25 / 20 = 1, plus
                // one for the remainder, so 2.
                int PartsCount = LinearParts.Count() / 20;
                if ((LinearParts.Count() % 20) != 0) PartsCount++;
                if (PartsCount > 2) PartsCount = 2;

                int RemainingParts = LinearParts.Count();
                if (RemainingParts > 40) RemainingParts = 40;
                int ReadPart = 0;
                for (int p = 0; p < PartsCount; p++)
                {
                    // Each page takes up to 20 of the segments still left; ReadPart keeps the
                    // position in the input across pages.
                    int Count = RemainingParts;
                    if (Count > 20) Count = 20;
                    RemainingParts -= Count;

                    // A full page is 20 × 12 + 2 = 242 bytes, which still fits in the byte-sized
                    // Length.
                    int Length = Marshal.SizeOf(typeof(tInterpolCurve)) * Count + 2;
                    NewRequest = new cTexNET.cMessage();
                    NewRequest.Msg = new byte[Length];
                    NewRequest.Msg[0] = (byte)Count;
                    NewRequest.Msg[1] = (byte)p;
                    NewRequest.Opcode = cMTDOpcodes.OPC_SET_INTERPOLATION;
                    NewRequest.Length = (byte)Length;
                    for (int i = 0; i < Count; i++)
                    {
                        tInterpolCurve curve;
                        // Values are narrowed to float and int to fill the four-byte record
                        // fields.
                        curve.coefA = (float)LinearParts[ReadPart].A;
                        curve.coefB = (float)LinearParts[ReadPart].B;
                        curve.begin = (int)LinearParts[ReadPart].Begin;

                        Array.Copy(
                            cSerializer.Serialize<tInterpolCurve>(curve),
                            0,
                            NewRequest.Msg,
                            Marshal.SizeOf(typeof(tInterpolCurve)) * i + 2,
                            Marshal.SizeOf(typeof(tInterpolCurve))
                        );
                        ReadPart++;
                    }

                    RequestStatus = eRequestStatus.eNEW_REQUEST;
                    while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                        Thread.Sleep(10);

                    if (RequestStatus != eRequestStatus.eSUCCESS)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same paging as the linear writer, with 15 segments a page and 30 at most. A full page is
        /// 15 × 16 + 2 = 242 bytes.
        /// </summary>
        public bool setInterpolation(QuadraticInterpolation.cQuadraticPart[] QuadraticParts)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                int PartsCount = QuadraticParts.Count() / 15;
                if ((QuadraticParts.Count() % 15) != 0) PartsCount++;
                if (PartsCount > 2) PartsCount = 2;

                int RemainingParts = QuadraticParts.Count();
                if (RemainingParts > 30) RemainingParts = 30;
                int ReadPart = 0;
                for (int p = 0; p < PartsCount; p++)
                {
                    int Count = RemainingParts;
                    if (Count > 15) Count = 15;
                    RemainingParts -= Count;

                    int Length = Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) * Count + 2;
                    NewRequest = new cTexNET.cMessage();
                    NewRequest.Msg = new byte[Length];
                    NewRequest.Msg[0] = (byte)Count;
                    NewRequest.Msg[1] = (byte)p;
                    NewRequest.Opcode = cMTDOpcodes.OPC_SET_INTERPOLATION_QUADRATIC;
                    NewRequest.Length = (byte)Length;
                    for (int i = 0; i < Count; i++)
                    {
                        tInterpolQuadraticCurve curve;
                        curve.coefA = (float)QuadraticParts[ReadPart].A;
                        curve.coefB = (float)QuadraticParts[ReadPart].B;
                        curve.coefC = (float)QuadraticParts[ReadPart].C;
                        curve.begin = (int)QuadraticParts[ReadPart].Begin;

                        Array.Copy(
                            cSerializer.Serialize<tInterpolQuadraticCurve>(curve),
                            0,
                            NewRequest.Msg,
                            Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) * i + 2,
                            Marshal.SizeOf(typeof(tInterpolQuadraticCurve))
                        );
                        ReadPart++;
                    }

                    RequestStatus = eRequestStatus.eNEW_REQUEST;
                    while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                        Thread.Sleep(10);

                    if (RequestStatus != eRequestStatus.eSUCCESS)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Sent and read as one byte at payload offset 8, so the byte value is the position in this
        /// list, with ePOSITIVE as 0.
        /// </summary>
        public enum eCurveType
        {
            ePOSITIVE,
            eNEGATIVE,
            eBIPOLAR,
            eINTERPOLATION_QUADRATIC,
        }

        /// <summary>
        /// Sends the curve settings as a 34-byte payload. Positive range is at 0, negative range at
        /// 4 and the curve type byte at 8. Temperature coefficient, zero, positive factor, negative
        /// factor, flags and standardization factor follow as four-byte values at 9, 13, 17, 21, 25
        /// and 29, and the segment count sits at 33.
        /// </summary>
        public bool SetCurveConfig(float positiveRange, float negativeRange, eCurveType curveType, float temperatureCoef, float zero, float positiveFactor, float negativeFactor, UInt32 flags, float standarizationFactor, Byte nInterpolationParts)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[4+4+1+4+4+4+4+4+4+1];


                Buffer.BlockCopy(BitConverter.GetBytes(positiveRange), 0, NewRequest.Msg, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(negativeRange), 0, NewRequest.Msg, 4, 4);
                NewRequest.Msg[8] = (byte)curveType;
                Buffer.BlockCopy(BitConverter.GetBytes(temperatureCoef), 0, NewRequest.Msg, 9, 4);
                Buffer.BlockCopy(BitConverter.GetBytes( zero), 0, NewRequest.Msg, 13, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(positiveFactor), 0, NewRequest.Msg, 17, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(negativeFactor), 0, NewRequest.Msg, 21, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(flags), 0, NewRequest.Msg, 25, 4);

                Buffer.BlockCopy(BitConverter.GetBytes(standarizationFactor), 0, NewRequest.Msg, 29, 4);
                Buffer.BlockCopy(BitConverter.GetBytes((Int16)nInterpolationParts), 0, NewRequest.Msg, 33, 1);

                NewRequest.Opcode = cMTDOpcodes.OPC_SET_CURVE_INFO;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    // The local copies change only after the device accepts the settings, so
                    // getValue uses only values that were accepted.
                    localStandarizationValue = standarizationFactor;
                    localOffsetValue = zero;
                    return true;
                }

            }
            return false;

        }

        /// <summary>
        /// Reads the layout SetCurveConfig writes, and accepts shorter replies: below 33 bytes the
        /// standardization factor defaults to 1, and below 34 the segment count defaults to 0. Both
        /// the zero and the factor are also stored for getValue. On failure all outputs are zero,
        /// with eBIPOLAR as the curve type.
        /// </summary>
        public bool getCurveConfig(out float positiveRange, out float negativeRange, out eCurveType curveType, out float temperatureCoef, out float zero, out float positiveFactor, out float negativeFactor, out UInt32 flags, out float standarizationFactor, out Byte nInterpolationParts)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_GET_CURVE_INFO;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);


                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    positiveRange = 0;
                    negativeRange = 0;
                    curveType = eCurveType.eBIPOLAR;
                    temperatureCoef = 0;
                    zero = 0;
                    positiveFactor = 0;
                    negativeFactor = 0;
                    flags = 0;
                    standarizationFactor = 0;
                    nInterpolationParts = 0;
                    return false;
                }


                positiveRange = BitConverter.ToSingle(NewRequest.Msg, 0);
                negativeRange = BitConverter.ToSingle(NewRequest.Msg, 4);
                curveType = (eCurveType)NewRequest.Msg[8];
                temperatureCoef = BitConverter.ToSingle(NewRequest.Msg, 9);
                zero = BitConverter.ToSingle(NewRequest.Msg, 13);
                localOffsetValue = zero;
                positiveFactor = BitConverter.ToSingle(NewRequest.Msg, 17);
                negativeFactor = BitConverter.ToSingle(NewRequest.Msg, 21);
                flags = BitConverter.ToUInt32(NewRequest.Msg, 25);

                // NewRequest.Length here is the reply length stored by the loop, not the one-byte
                // request length.
                if (NewRequest.Length >= 33)
                {
                    standarizationFactor = BitConverter.ToSingle(NewRequest.Msg, 29);
                }
                else
                {
                    standarizationFactor = 1;
                }

                if (NewRequest.Length >= 34)
                {
                    nInterpolationParts = NewRequest.Msg[33];
                }
                else
                {
                    nInterpolationParts = 0;
                }
                
                localStandarizationValue = standarizationFactor;

                return true;
            }

            positiveRange = 0;
            negativeRange = 0;
            curveType = eCurveType.eBIPOLAR;
            temperatureCoef = 0;
            zero = 0;
            positiveFactor = 0;
            negativeFactor = 0;
            flags = 0;
            standarizationFactor = 0;
            nInterpolationParts = 0;
            return false;
        }

        /// <summary>
        /// Sends the model text in a fixed 20-byte field. The text is encoded with the system
        /// default code page and cut to 20 bytes, and the rest of the field stays zero.
        /// </summary>
        public bool setModel(string model)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[20];

                var asciiModel = System.Text.Encoding.Default.GetBytes(model);
                int Length = asciiModel.Count();
                if (Length > 20) Length = 20;
                Buffer.BlockCopy(asciiModel, 0, NewRequest.Msg, 0, Length);
                NewRequest.Opcode = cMTDOpcodes.OPC_SET_MODEL;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Uses a 20-byte field like setModel but copies at most 10 bytes of text, so bytes 10 to
        /// 19 stay zero.
        /// </summary>
        public bool setSerialNumber(string serialNumber)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[20];
                var asciiModel = System.Text.Encoding.Default.GetBytes(serialNumber);
                int Length = asciiModel.Count();
                if (Length > 10) Length = 10;
                Buffer.BlockCopy(asciiModel, 0, NewRequest.Msg, 0, Length);
                NewRequest.Opcode = cMTDOpcodes.OPC_SET_SERIAL_NUMBER;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Decodes the first 20 reply bytes as ASCII; any zero padding stays in the string as NUL
        /// characters.
        /// </summary>
        public bool getModel(out String model)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_GET_MODEL;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    model = "";
                    return false;
                }

                model = System.Text.Encoding.ASCII.GetString(NewRequest.Msg,0,20);
                return true;
            }

            model = "";
            return false;

        }

        /// <summary>
        /// Decodes the first 10 reply bytes as ASCII, matching the 10 bytes setSerialNumber writes;
        /// padding is not trimmed.
        /// </summary>
        public bool getSerialNumber(out String SerialNumber)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_GET_SERIAL_NUMBER;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    SerialNumber = "";
                    return false;
                }

                SerialNumber = System.Text.Encoding.ASCII.GetString(NewRequest.Msg, 0, 10);
                return true;
            }

            SerialNumber = "";
            return false;

        }

        /// <summary>
        /// Sends six one-byte settings in parameter order. Each Int32 is cast to byte, so only its
        /// low eight bits go out; for example, 300 is sent as 44.
        /// </summary>
        public bool setProtocol(Int32 protocol, Int32 baudrate, Int32 resolution, Int32 factor, Int32 unit, Int32 mod)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[6];
                NewRequest.Msg[0] = (byte)protocol;
                NewRequest.Msg[1] = (byte)baudrate;
                NewRequest.Msg[2] = (byte)resolution;
                NewRequest.Msg[3] = (byte)factor;
                NewRequest.Msg[4] = (byte)unit;
                NewRequest.Msg[5] = (byte)mod;
                NewRequest.Opcode = cMTDOpcodes.OPC_SET_PROTOCOL;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Reads the six bytes back in the same order and replaces any value above its range with
        /// 0. Protocol, baud rate, unit and mod accept 0 or 1, resolution 0 to 8 and factor 0 to 4;
        /// for example, a resolution byte of 9 is returned as 0.
        /// </summary>
        public bool getProtocol(out Int32 protocol, out Int32 baudrate, out Int32 resolution, out Int32 factor, out Int32 unit, out Int32 mod)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_GET_PROTOCOL;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    protocol = 0;
                    baudrate = 0;
                    resolution = 0;
                    factor = 0;
                    unit = 0;
                    mod = 0;
                    return false;
                }

                protocol = NewRequest.Msg[0];
                baudrate = NewRequest.Msg[1];
                resolution = NewRequest.Msg[2];
                factor = NewRequest.Msg[3];
                unit = NewRequest.Msg[4];
                mod = NewRequest.Msg[5];

                if (protocol > 1) protocol = 0;
                if (baudrate > 1) baudrate = 0;
                if (resolution > 8) resolution = 0;
                if (factor > 4) factor = 0;
                if (unit > 1) unit = 0;
                if (mod > 1) mod = 0;



                return true;
            }
            protocol = 0;
            baudrate = 0;
            resolution = 0;
            factor = 0;
            unit = 0;
            mod = 0;
            return false;
        }

        /// <summary>
        /// Sends the address as the single payload byte.
        /// </summary>
        public bool setI2CAddress(Byte Address)
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Msg[0] = Address;
                NewRequest.Opcode = cMTDOpcodes.OPC_SET_I2C_ADDRESS;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns reply byte 0, or 0 when the exchange fails or the object is inactive.
        /// </summary>
        public bool getI2CAddress(out Byte Address)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_GET_I2C_ADDRESS;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    Address = 0;
                    return false;
                }

                Address = NewRequest.Msg[0];
                return true;
            }

            Address = 0;
            return false;
        }

        /// <summary>
        /// Decodes the first 10 reply bytes as ASCII.
        /// </summary>
        public bool getVersion(out String version)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_GET_VERSION;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    version = "";
                    return false;
                }

                version = System.Text.Encoding.ASCII.GetString(NewRequest.Msg, 0, 10);
                return true;
            }

            version = "";
            return false;
        }

        /// <summary>
        /// Reads two UInt32 values from reply bytes 0 and 4; both are 0 when the exchange fails.
        /// </summary>
        public bool getStatus(out UInt32 FwChks, out UInt32 FwCalcChks)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cMTDOpcodes.OPC_STATUS;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus != eRequestStatus.eSUCCESS)
                {
                    FwChks = 0;
                    FwCalcChks = 0;
                }
                else
                {
                    FwChks = BitConverter.ToUInt32(NewRequest.Msg, 0);
                    FwCalcChks = BitConverter.ToUInt32(NewRequest.Msg, 4);
                }

                return true;
            }

            FwChks = 0;
            FwCalcChks = 0;
            return false;
        }

        /// <summary>
        /// The opcode byte itself is also sent as the one-byte payload.
        /// </summary>
        public bool Save()
        {
            if (bActive)
            {
                setLocked(false);

                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Msg[0] = cMTDOpcodes.OPC_SAVE;
                NewRequest.Opcode = cMTDOpcodes.OPC_SAVE;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Sends the lock or unlock text as the payload, 11 or 13 bytes, under the matching opcode.
        /// Every write method calls it with false first, so each write costs an extra exchange;
        /// nothing in this class calls it with true.
        /// </summary>
        public bool setLocked(bool Locked)
        {
            if (bActive)
            {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                NewRequest = new cTexNET.cMessage();

                Byte[] asciiModel;
                int Length;

                if( Locked )
                {
                    asciiModel = System.Text.Encoding.Default.GetBytes("FlowTEXLOCK");
                    // Each length is the byte count of its text, so the copy below takes the whole
                    // text and nothing more.
                    Length = 11;
                }
                else
                {
                    asciiModel = System.Text.Encoding.Default.GetBytes("FlowTEXUNLOCK");
                    Length = 13;
                }

                NewRequest.Msg = new byte[Length];
                Buffer.BlockCopy(asciiModel, 0, NewRequest.Msg, 0, Length);

                if (Locked)
                {
                    NewRequest.Opcode = cMTDOpcodes.OPC_LOCK;
                }
                else
                {
                    NewRequest.Opcode = cMTDOpcodes.OPC_UNLOCK;
                }

                NewRequest.Length = (byte)Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))
                    Thread.Sleep(10);

                if (RequestStatus == eRequestStatus.eSUCCESS)
                {
                    return true;
                }

            }
            return false;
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
        /// Seeds both extremes with the current averaged flow; the poll loop then widens them as
        /// new averages arrive.
        /// </summary>
        public override void resetMaxMin()
        {
            MaxFlow = flow;
            MinFlow = flow;
        }

        /// <summary>
        /// With the bypass on, standardization is undone around the stored zero: ((flow − zero) /
        /// factor) + zero. For example, flow 10, zero 2 and factor 2 give (8 / 2) + 2 = 6. A stored
        /// factor of 0 makes the double division give infinity or NaN. In either branch, when
        /// StdCalibration is set, its error for the value is subtracted.
        /// </summary>
        public override double getValue()
        {
            if (bBypassStandarization)
            {
                double ret = ((flow - localOffsetValue) / localStandarizationValue) + localOffsetValue;

                if (StdCalibration != null)
                {
                    double err = StdCalibration.getError(ret);
                    return ret - err;
                }

                return ret;
            }
            else
            {
                if (StdCalibration != null)
                {
                    double err = StdCalibration.getError(flow);
                    return flow - err;
                }

                return flow;
            }
        }

        /// <summary>
        /// Reads the raw average live from RawStatistics, not from the raw field, which holds that
        /// average as of the last raw reply.
        /// </summary>
        public override double getRaw()
        {
            return RawStatistics.Average;
        }

        /// <summary>
        /// One-byte opcodes, each an ASCII letter. Most set and get pairs share a letter, upper
        /// case to set and lower case to get. The poll cycle also compares reply opcodes against
        /// these values.
        /// </summary>
        private static class cMTDOpcodes
        {
            public static readonly byte OPC_READ_FLOW = (byte)'F';                 // 'F' -> Flow,Temperature (float,float)
            public static readonly byte OPC_READ_RAW = (byte)'R';                 // 'R' -> raw,Temperature (float,float)

            public static readonly byte OPC_SET_POSITIVE_COEFS = (byte)'C';                 // 'C' -> Positive siede coeficientes
            public static readonly byte OPC_GET_POSITIVE_COEFS = (byte)'c';    // 'c' -> get Positive siede coeficientes
            public static readonly byte OPC_SET_NEGATIVE_COEFS = (byte)'D';     // 'D' -> Negative side coeficientes
            public static readonly byte OPC_GET_NEGATIVE_COEFS = (byte)'d';     // 'd' -> get Negative  side coeficientes
            public static readonly byte OPC_SET_CURVE_INFO = (byte)'E';
            public static readonly byte OPC_GET_CURVE_INFO = (byte)'e';

            public static readonly byte OPC_SET_MODEL = (byte)'M';
            public static readonly byte OPC_GET_MODEL = (byte)'m';
            public static readonly byte OPC_SET_SERIAL_NUMBER = (byte)'N';
            public static readonly byte OPC_GET_SERIAL_NUMBER = (byte)'n';

            public static readonly byte OPC_SET_PROTOCOL = (byte)'P';
            public static readonly byte OPC_GET_PROTOCOL = (byte)'p';
            public static readonly byte OPC_SAVE = (byte)'S'; //'S' -> Salva na memória permanente
            public static readonly byte OPC_GET_VERSION = (byte)'v';
            public static readonly byte OPC_STATUS = (byte)'h'; //'h' -> UInt32 (FwChks,FwCalcChks)
            public static readonly byte OPC_LOCK = (byte)'L'; //'L' -> 11 bytes ("FlowTEXLOCK")
            public static readonly byte OPC_UNLOCK = (byte)'l'; //'l' -> 13 bytes ("FlowTEXUNLOCK")

            public static readonly byte OPC_SET_INTERPOLATION = (byte)'I'; //Command to set Linear Interpolation parameters
            public static readonly byte OPC_GET_INTERPOLATION = (byte)'i'; //Command to get Linear Interpolation parameters
            public static readonly byte OPC_SET_INTERPOLATION_QUADRATIC = (byte)'J'; //Command to set Quadratic Interpolation parameters
            public static readonly byte OPC_GET_INTERPOLATION_QUADRATIC = (byte)'j'; //Command to get Quadratic Interpolation parameters

            public static readonly byte OPC_SET_I2C_ADDRESS = (byte)'A';
            public static readonly byte OPC_GET_I2C_ADDRESS = (byte)'a';
        }

        /// <summary>
        /// Record for one linear segment. Three four-byte fields in the default sequential layout
        /// give a Marshal.SizeOf of 12, the stride used by the linear readers and writers.
        /// </summary>
        struct tInterpolCurve
        {
            public float coefA;
            public float coefB;
            public int begin;
        };

        /// <summary>
        /// Record for one quadratic segment: four four-byte fields, 16 bytes, the stride of the
        /// quadratic pages.
        /// </summary>
        struct tInterpolQuadraticCurve
        {
            public float coefA;
            public float coefB;
            public float coefC;
            public int begin;
        };


    }
}
