/*
 * Three device drivers built on the cDigitalIO and cInstrument bases. cUSBRelay drives a USB relay
 * board directly on the caller's thread. cMES, a Modbus ASCII master on a serial port, and cMF700,
 * a serial flow reader, each run a background task that loops about every 10 ms. In those two,
 * public calls only post a CommRequest; the task consumes it, then steps a state machine from
 * disconnected to setup, open and polling, and drops back to setup when a transfer fails. With
 * auto-detection on, each setup tries the next sorted port name, and plain fields such as _Output
 * and bError are shared between callers and the task.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DorsaTra
{
    /// <summary>
    /// Drives the first relay board the UsbRelayNet enumerator reports; output bit n maps to relay
    /// channel n+1.
    /// </summary>
    class cUSBRelay : cDigitalIO
    {
        /// <summary>
        /// True once Init has found a board and built _selectedRelay; Restart clears it to force a
        /// new enumeration.
        /// </summary>
        private bool bActive;
        /// <summary>
        /// Starts raised until Init or Connect succeeds; isConnected, Disconnect and Restart raise
        /// it again.
        /// </summary>
        private bool bError = true;
        readonly UsbRelayNet.RelayLib.RelaysEnumerator _relaysEnumerator = new UsbRelayNet.RelayLib.RelaysEnumerator();
        /// <summary>
        /// Handle and descriptor of the chosen board; ChannelsCount in _infoRelay bounds every
        /// write.
        /// </summary>
        private UsbRelayNet.RelayLib.Relay _selectedRelay;
        private UsbRelayNet.RelayLib.RelayInfo _infoRelay;
        
        [DisplayName("Saídas digitais")]
        public override ushort Output
        {
            get
            {
                return _Output;
            }
            set
            {
                        // Skips the write when the value equals the stored mirror. After
                        // setOutput, _Output keeps only the bits that exist as channels, so it can
                        // differ from value.
                        if (value != _Output)
                        {
                            setOutput(value);
                            NotifyPropertyChanged("Output");
                        }
            }
        }

        public cUSBRelay()
        {
            bActive = false;
            _ConnectionType = eConnectionType.eUSB;
        }

        public override void Init()
        {
            // intialize
            if (!bActive)
            {
                // Takes the first board reported; if none is found, bActive stays false and the
                // Connect below does nothing.
                IEnumerable<UsbRelayNet.RelayLib.RelayInfo> systems = _relaysEnumerator.CollectInfo();
                if (systems != null && systems.Count() > 0)
                {
                    _infoRelay = systems.First();

                    _selectedRelay = new UsbRelayNet.RelayLib.Relay(_infoRelay);

                        bActive = true;
                        bError = false;
                }
            }
            // Runs on every call, so Init also reopens a board that was found earlier but is
            // closed.
            Connect();
        }

        public override void Connect()
        {
            if (bActive)
            {
                if (_selectedRelay != null)
                {
                    // Opening only when closed keeps repeated calls from reopening an open handle;
                    // Restart reaches Connect twice, once through Init.
                    if (!_selectedRelay.IsOpened)
                    {
                        _selectedRelay.Open();
                        bError = false;
                        ConnectionStatus = eConnectionStatus.eCONNECTED;
                    }
                }
            }
        }

        /// <summary>
        /// Besides answering, refreshes ConnectionStatus and bError: an open board marks connected,
        /// a missing board or an inactive driver marks disconnected with error, and an active but
        /// closed board returns false without changing either.
        /// </summary>
        override public bool isConnected()
        {
            if (bActive)
            {
                if (_selectedRelay != null)
                {
                    if (_selectedRelay.IsOpened)
                    {
                        ConnectionStatus = eConnectionStatus.eCONNECTED;
                    }
                    return _selectedRelay.IsOpened;
                }
                else
                {
                    ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                    bError = true;
                    return false;
                }
            }
            ConnectionStatus = eConnectionStatus.eDISCONNECTED;
            bError = true;
            return false;
        }

        /// <summary>
        /// Closes only an open board but always reports disconnected; bError is raised only when a
        /// close actually happens.
        /// </summary>
        public override void Disconnect()
        {
            if (bActive)
            {
                if (_selectedRelay != null)
                {
                    if (_selectedRelay.IsOpened)
                    {
                        bError = true;
                        _selectedRelay.Close();
                    }
                }
            }
            ConnectionStatus = eConnectionStatus.eDISCONNECTED;
        }

        public override bool Error()
        {
            return bError;
        }

        public override bool isActive()
        {
            return bActive;
        }

        /// <summary>
        /// Writes every channel from one bit mask and rebuilds _Output from the bits it wrote.
        /// Example, 2-channel board and value 0b1011: channels 1 and 2 on, bits 2 and 3 dropped,
        /// _Output becomes 3. An exception triggers Restart and a new pass from channel 1; after
        /// three failed passes the call returns with _Output unchanged. Nothing happens while
        /// isConnected is false.
        /// </summary>
        public override void setOutput(ushort value)
        {
            if (isConnected())
            {
                int retry = 3;
                while (retry > 0)
                {
                    try
                    {
                        int maxCh = _infoRelay.ChannelsCount;
                        ushort val = 1;
                        ushort output = 0;
                        for (int i = 0; i < maxCh; i++)
                        {
                            _selectedRelay.WriteChannel(i + 1, (value & val) != 0);
                            if ((value & val) != 0)
                            {
                                output |= val;
                            }
                            val = (ushort)(val << 1);
                        }
                        _Output = output;
                        retry = 0;
                    }
                    catch
                    {
                        Restart();
                        retry--;
                    }
                }
            }
        }

        /// <summary>
        /// Tears the handle down and re-enumerates: clearing bActive makes Init pick the first
        /// board again and build a new Relay, which its Connect opens; the second Connect then
        /// finds it open.
        /// </summary>
        void Restart()
        {
            bError = true;
            _selectedRelay.Close();
            Disconnect();
            bActive = false;
            Init();
            Connect();
        }

        /// <summary>
        /// Switches one zero-based output, channel output+1, and updates only its bit. Example:
        /// output 2 with active true writes channel 3 and sets bit value 4 in _Output. An index at
        /// or beyond ChannelsCount is ignored without error; failures retry as in the mask version.
        /// </summary>
        public override void setOutput(int output, bool active)
        {
            if (isConnected())
            {
                int retry = 3;
                while (retry > 0)
                {
                    try
                    {
                        int maxCh = _infoRelay.ChannelsCount;
                        if (output < maxCh)
                        {
                            ushort val = (ushort)(1 << output);
                            _selectedRelay.WriteChannel(output + 1, active);
                            if (active)
                            {
                                _Output |= val ;
                            }
                            else
                            {
                                _Output &= (ushort)(~val );
                        }
                        }
                        retry = 0;
                    }
                    catch
                    {
                        Restart();
                        retry--;
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the mirror kept by setOutput, not a read from the board.
        /// </summary>
        public override ushort getOutputsState()
        {
            return _Output;
        }
    }


    /// <summary>
    /// Digital outputs held by a Modbus unit at address 0x10 over FieldTalk's serial ASCII master.
    /// Callers only change _Output, and the background task copies it to the unit.
    /// </summary>
    public class cMES : cDigitalIO
    {
        Task TheTask;
        Action TaskAction;
        bool bActive;

        FieldTalk.MbusAsciiMasterProtocol mbMES;
        /// <summary>
        /// One queued register transfer: status chooses whether communicationPoll writes or reads
        /// registers from address, and is set to success or fail afterwards.
        /// </summary>
        class cMBRequest
        {
            public int address;
            public Int16[] registers;
            public eRequestStatus status;
        }

        /// <summary>
        /// Drained by communicationPoll one entry per pass, ahead of the idle output sync; created
        /// in Init before the task starts.
        /// </summary>
        List<cMBRequest> Requests;

        /// <summary>
        /// Set to MAX_COMM_RETRY on each open; polling returns to setup if it reaches zero.
        /// </summary>
        int commRetry;
        int MAX_COMM_RETRY = 1;
        /// <summary>
        /// Index into the sorted port names during auto-detection, -1 meaning none chosen yet;
        /// AutoDetectPort is cleared when a port is set explicitly.
        /// </summary>
        int portIdx = -1;
        bool AutoDetectPort = true;
        
        /// <summary>
        /// Time since the last open attempt; the open state waits up to 200 ms on it before
        /// retrying setup.
        /// </summary>
        Stopwatch TimerToOpen;

        /// <summary>
        /// Posted by callers and consumed by the task: eCONNECT moves a disconnected link into
        /// setup, eDISCONECT forces the disconnected state, eSTANDBY means nothing pending.
        /// </summary>
        enum eCommRequest
        {
            eSTANDBY,
            eCONNECT,
            eDISCONECT
        }
        enum eCommunicationMSatate
        {
            eDISCONNECTED,
            eSETUP,
            eOPEN,
            ePOLLING
        }
        eCommunicationMSatate CommState;
        eCommRequest CommRequest;

        enum eRequestMState
        {
            eREAD_DATA,
            eWRITE_DATA
        }
        enum eRequestStatus
        {
            ePENDING_READ,
            ePENDING_WRITE,
            eSUCCESS,
            eFAIL
        }

        /// <summary>
        /// Cleared only by a successful Modbus transfer in communicationPoll; isConnected reports
        /// its inverse.
        /// </summary>
        bool bError = true;

        public cMES() : base()
        {
            mbMES = new FieldTalk.MbusAsciiMasterProtocol();
            bActive = false;

            TimerToOpen = new Stopwatch();
            TimerToOpen.Start();

            _ConnectionType = eConnectionType.eSerial;
        }
        [DisplayName("Porta Serial")]
        public override string SerialPort
        {
            get
            {
                return _SerialPort;
            }

            set
            {
                if (value != _SerialPort)
                {
                    _SerialPort = value;
                    if (_SerialPort != null)
                    {
                        try
                        {
                            // Read before Disconnect, which sets the status to disconnected at
                            // once.
                            bool wasConnected = ConnectionStatus != eConnectionStatus.eDISCONNECTED;
                            Disconnect();
                            // Waits until the task has taken the disconnect, so Connect below
                            // reopens on the new port instead of being merged with it.
                            while (CommRequest == eCommRequest.eDISCONECT) System.Threading.Thread.Sleep(10);

                            // The explicit name replaces auto-detection, so the next setup opens
                            // exactly this port.
                            portIdx = -1;
                            AutoDetectPort = false;
                            mbMES.portName = _SerialPort;

                            if (wasConnected)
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
                        // Null returns to auto-detection, starting again from the first sorted
                        // port.
                        portIdx = -1;
                        AutoDetectPort = true;
                    }

                    NotifyPropertyChanged("SerialPort");
                }
            }
        }

        /// <summary>
        /// Starts the endless task once; Requests must exist first because polling reads it.
        /// </summary>
        public override void Init()
        {
            if (!bActive)
            {
                _Output = 0;
                Requests = new List<cMBRequest>();
                TaskAction = new Action(task);
                TheTask = new Task(TaskAction);
                TheTask.Start();
                bActive = true;
            }
        }

        /// <summary>
        /// Calls Init on first use, then posts the request; the task enters setup only from the
        /// disconnected state, so a connect during polling keeps the link.
        /// </summary>
        public override void Connect()
        {
            if (!bActive)
            {
                Init();
            }

            if (bActive)
            {
                CommRequest = eCommRequest.eCONNECT;
            }
        }

        /// <summary>
        /// Reports disconnected at once and leaves closing the protocol to the task. When already
        /// disconnected nothing is posted, which lets the SerialPort setter's wait end at once.
        /// </summary>
        public override void Disconnect()
        {
            if (bActive)
            {
                if (ConnectionStatus != eConnectionStatus.eDISCONNECTED)
                {
                    CommRequest = eCommRequest.eDISCONECT;
                    ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                }
            }
        }

        public override bool isConnected()
        {
            return !bError;
        }

        public override bool Error()
        {
            return bError;
        }

        public override bool isActive()
        {
            return bActive;
        }

        /// <summary>
        /// Runs forever, one pass about every 10 ms: first applies any posted request, then
        /// advances the link state.
        /// </summary>
        void task()
        {
            while (true)
            {
                switch (CommRequest)
                {
                    case eCommRequest.eCONNECT:
                        if (CommState == eCommunicationMSatate.eDISCONNECTED)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        CommRequest = eCommRequest.eSTANDBY;
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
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
                        // Closes the protocol on each pass while disconnected and keeps the error
                        // raised.
                        if (mbMES.isOpen())
                        {
                            mbMES.closeProtocol();
                        }
                        bError = true;
                        ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                        break;
                    case eCommunicationMSatate.eSETUP:
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                        try
                        {
                            if (mbMES.isOpen())
                            {
                                mbMES.closeProtocol();
                            }

                            // Each setup pass moves to the next sorted port name and wraps. With
                            // COM1, COM3 and COM4, portIdx goes from -1 to 0 (COM1), then 1, 2 and
                            // back to 0, so a link that keeps failing scans all ports.
                            if (AutoDetectPort)
                            {
                                try
                                {
                                    List<string> ports = new List<string>(System.IO.Ports.SerialPort.GetPortNames());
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
                                        mbMES.portName = ports[portIdx];
                                    }
                                    else
                                    {
                                        // No ports: nothing is opened and the next pass scans
                                        // again.
                                        portIdx = -1;
                                    }
                                }
                                catch
                                {
                                    portIdx = -1;
                                }
                            }

                            if (portIdx >= 0 || !AutoDetectPort)
                            {
                                // Framing, retry count and timeout are set again before every
                                // open.
                                mbMES.baudRate = 230400;
                                mbMES.dataBits = 8;
                                mbMES.stopBits = 1;
                                mbMES.parity = 2;
                                mbMES.setRetryCnt(10);

                                mbMES.setTimeout(200);


                                mbMES.openProtocol();
                                commRetry = MAX_COMM_RETRY;
                                CommState = eCommunicationMSatate.eOPEN;
                                TimerToOpen.Restart();
                            }
                        }
                        catch
                        {
                        }
                        // Also reached after a failed open, which leaves the state at setup, so
                        // the next pass retries, on the next port when auto-detecting.
                        break;
                    case eCommunicationMSatate.eOPEN:
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                        // Polling starts as soon as the protocol reports open; otherwise setup is
                        // retried after 200 ms.
                        if (mbMES.isOpen())
                        {
                            CommState = eCommunicationMSatate.ePOLLING;
                        }
                        else if (TimerToOpen.ElapsedMilliseconds > 200)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        break;
                    case eCommunicationMSatate.ePOLLING:
                        communicationPoll();
                        // communicationPoll switches to setup itself on a failed transfer; this
                        // check covers commRetry reaching zero.
                        if (commRetry == 0)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                            ConnectionStatus = eConnectionStatus.eCONNECTING;
                        }
                        break;
                }

                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Handles at most one transfer per call: the head queued request if any, otherwise the
        /// idle cycle that syncs the outputs.
        /// </summary>
        void communicationPoll()
        {
            if (mbMES.isOpen())
            {
                if (Requests.Count() > 0)
                {
                    // A pending write runs before a pending read. The entry is removed whatever
                    // its outcome, so a failed request is not retried, and a failure also sends
                    // the link back to setup.
                    if (Requests[0].status == eRequestStatus.ePENDING_WRITE)
                    {
                        if (mbMES.writeMultipleRegisters(0x10, Requests[0].address, Requests[0].registers) == 0)
                        {
                            Requests[0].status = eRequestStatus.eSUCCESS;
                            bError = false;
                        }
                        else
                        {
                            Requests[0].status = eRequestStatus.eFAIL;
                            bError = true;
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                    }
                    if (Requests[0].status == eRequestStatus.ePENDING_READ)
                    {
                        if (mbMES.readMultipleRegisters(0x10, Requests[0].address, Requests[0].registers) == 0)
                        {
                            Requests[0].status = eRequestStatus.eSUCCESS;
                            bError = false;
                        }
                        else
                        {
                            Requests[0].status = eRequestStatus.eFAIL;
                            bError = true;
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                    }
                    Requests.RemoveAt(0);
                }
                else
                {
                    // Idle cycle: reads three registers from 9, and when the first differs from
                    // _Output writes _Output back to register 9 alone (count 1). Example: the unit
                    // holds 4 and _Output is 5, so 5 is written; a match writes nothing. Only a
                    // successful read marks the link connected.
                    short[] reg = new short[3];

                    if (mbMES.readMultipleRegisters(0x10, 9, reg) == 0)
                    {
                        if (reg[0] != _Output)
                        {
                            reg[0] = (short)_Output;
                            mbMES.writeMultipleRegisters(0x10, 9, reg, 1);
                        }
                        ConnectionStatus = eConnectionStatus.eCONNECTED;
                        bError = false;
                    }
                    else
                    {
                        bError = true;
                        CommState = eCommunicationMSatate.eSETUP;
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                    }
                }
            }
        }

        public override void setOutput(ushort value)
        {
            // Only stores the mask; the task pushes it to register 9 on its next idle poll.
            _Output = value;
        }

        public override void setOutput(int output, bool active)
        {
            // Example: output 1 gives val 2; active true clears bit 1, active false sets it.
            ushort val = (ushort)(1 << output);
            if (active)
            {
                _Output &= (ushort)(~val); // inverte o sinal da saida
            }
            else
            {
                _Output |= val; // inverte o sinal da saida
            }
        }
        
        public override ushort getOutputsState()
        {
            return _Output;
        }
    }

    /// <summary>
    /// Flow reader: a background task reads text lines from a serial port at 115200 baud, 8 data
    /// bits, no parity, 1 stop bit. It smooths the first numeric field through SignalStatistics and
    /// tracks the maximum and minimum of the smoothed flow.
    /// </summary>
    class cMF700 : cInstrument
    {
        System.IO.Ports.SerialPort TheSerialPort;
        Task TheTask;
        bool TaskEnd;
        Action TaskAction;
        /// <summary>
        /// Latest smoothed value. MaxFlow and MinFlow start at 0 and only widen from there until
        /// resetMaxMin sets both to flow.
        /// </summary>
        public float flow = 0;
        public float MaxFlow = 0;
        public float MinFlow = 0;
        bool bActive;
        /// <summary>
        /// Characters of the line being received; emptied on CR, LF or when it grows past strMFLen.
        /// </summary>
        string strMF = "";

        const int strMFLen = 20;

        /// <summary>
        /// Time since the last parsed value; after 2000 ms without one, communicationPoll lowers
        /// commRetry.
        /// </summary>
        Stopwatch MessageTimer;
        Stopwatch TimerToOpen;

        /// <summary>
        /// With MAX_COMM_RETRY at 1, a single 2-second silence sends the task back to setup.
        /// </summary>
        int commRetry;
        int MAX_COMM_RETRY = 1;
        
        int portIdx = -1;
        bool AutoDetectPort = true;
        enum eCommRequest
        {
            eSTANDBY,
            eCONNECT,
            eDISCONECT
        }
        enum eCommunicationMSatate
        {
            eDISCONNECTED,
            eSETUP,
            eOPEN,
            ePOLLING
        }

        eCommunicationMSatate CommState;
        eCommRequest CommRequest;

        bool bError = true;

        public cMF700() : base()
        {
            // Fixed smoothing settings; the resulting Average becomes flow.
            SignalStatistics.Alpha = 0.5;
            SignalStatistics.Order = 5;
            SignalStatistics.Window = 10;
            TheSerialPort = new System.IO.Ports.SerialPort();
            bActive = false;

            MessageTimer = new Stopwatch();
            MessageTimer.Start();
            CommState = eCommunicationMSatate.eDISCONNECTED;
            CommRequest = eCommRequest.eSTANDBY;

            TimerToOpen = new Stopwatch();
            TimerToOpen.Restart();
        }

        ~cMF700()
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
            return "MF700";
        }

        public override bool Error()
        {
            return bError;
        }

        /// <summary>
        /// Records whether the link was up, posts a disconnect and fixes the given name with
        /// auto-detection off. It reconnects only if the link was up.
        /// </summary>
        public override void setSerialPort(string comName)
        {
            if (comName != null)
            {
                try
                {
                    bool wasConnected = isConnected();
                    disconnect();

                    portIdx = -1;
                    AutoDetectPort = false;

                    // The task closes the port on its next pass; PortName cannot change while open.
                    for (int i = 0; i < 100 && TheSerialPort.IsOpen; i++) System.Threading.Thread.Sleep(10);
                    // If the port is still open after the wait of up to 1 s (100 × 10 ms), this
                    // assignment throws and the catch keeps the old name.
                    TheSerialPort.PortName = comName;

                    if (wasConnected)
                    {
                        connect();
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Null returns to auto-detection from the first sorted port; the open port is kept
                // until the next setup.
                portIdx = -1;
                AutoDetectPort = true;
            }
        }

        /// <summary>
        /// Starts the task once and then requests a connection; later calls only repeat the
        /// connect.
        /// </summary>
        public override void init()
        {
            // intialize
            if (!bActive)
            {
                TaskAction = new Action(task);
                TheTask = new Task(TaskAction);
                TaskEnd = false;
                TheTask.Start();
                bActive = true;
            }
            connect();
        }
        
        /// <summary>
        /// Posts only when isConnected is false, so a pending or running connection is not
        /// requested again.
        /// </summary>
        public override void connect()   // dados
        {
            if (bActive)
            {
                if (!isConnected())
                {
                    CommRequest = eCommRequest.eCONNECT;
                }
            }
        }
        
        /// <summary>
        /// Answers from the intended state, not from received data. A pending disconnect gives
        /// false and a pending connect gives true; otherwise every state but disconnected counts,
        /// including setup and open.
        /// </summary>
        public override bool isConnected()     // dados
        {
            if (CommRequest == eCommRequest.eDISCONECT)
            {
                return false;
            }
            if (CommRequest == eCommRequest.eCONNECT)
            {
                return true;
            }
            if (CommState == eCommunicationMSatate.eDISCONNECTED)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Posts only when isConnected is true; the task closes the port on its next pass.
        /// </summary>
        public override void disconnect()   // dados
        {
            if (bActive)
            {
                if (isConnected())
                {
                    CommRequest = eCommRequest.eDISCONECT;
                }
            }
        }

        public override bool isActive()
        {
            return bActive;
        }

        /// <summary>
        /// Same request-then-state loop as cMES, but it ends when TaskEnd is set, and the polling
        /// step turns exceptions into a return to setup.
        /// </summary>
        void task()
        {
            while (!TaskEnd)
            {
                switch (CommRequest)
                {
                    case eCommRequest.eCONNECT:
                        if (CommState == eCommunicationMSatate.eDISCONNECTED)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        CommRequest = eCommRequest.eSTANDBY;
                        break;
                    case eCommRequest.eDISCONECT:
                        CommState = eCommunicationMSatate.eDISCONNECTED;
                        CommRequest = eCommRequest.eSTANDBY;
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
                        // Closes the port on each pass while disconnected and keeps the error
                        // raised.
                        if (TheSerialPort.IsOpen)
                        {
                            TheSerialPort.Close();
                        }
                        bError = true;
                        break;
                    case eCommunicationMSatate.eSETUP:
                        try
                        {
                            if (TheSerialPort.IsOpen)
                            {
                                TheSerialPort.Close();
                            }

                            // Same scan as in cMES: each setup advances to the next sorted port
                            // name, wrapping to the first.
                            if (AutoDetectPort)
                            {
                                try
                                {
                                    List<string> ports = new List<string>(System.IO.Ports.SerialPort.GetPortNames());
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
                                        portIdx = -1;
                                    }
                                }
                                catch
                                {
                                    portIdx = -1;
                                }
                            }

                            if (portIdx >= 0 || !AutoDetectPort)
                            {
                                // Open may throw, for instance on a busy or missing port; the
                                // catch leaves the state at setup for the next pass.
                                TheSerialPort.BaudRate = 115200;
                                TheSerialPort.DataBits = 8;
                                TheSerialPort.Parity = System.IO.Ports.Parity.None;
                                TheSerialPort.StopBits = System.IO.Ports.StopBits.One;

                                TheSerialPort.Open();
                                commRetry = MAX_COMM_RETRY;
                                CommState = eCommunicationMSatate.eOPEN;
                                TimerToOpen.Restart();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case eCommunicationMSatate.eOPEN:
                        // Polling starts once the port is open; otherwise setup is retried after
                        // 200 ms.
                        if (TheSerialPort.IsOpen)
                        {
                            CommState = eCommunicationMSatate.ePOLLING;
                        }
                        else if (TimerToOpen.ElapsedMilliseconds > 200)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        break;
                    case eCommunicationMSatate.ePOLLING:
                        try
                        {
                            communicationPoll();
                        }
                        catch (Exception)
                        {
                            // A read that fails (device unplugged) reopens the port through setup.
                            bError = true;
                            commRetry = 0;
                        }
                        // commRetry reaches zero after a counted silence in communicationPoll or
                        // an exception above.
                        if (commRetry == 0)
                        {
                            CommState = eCommunicationMSatate.eSETUP;
                        }
                        break;
                }

                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Drains every waiting byte into strMF and parses each completed line, then checks the
        /// silence timer.
        /// </summary>
        void communicationPoll()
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

                    // A zero byte is neither stored nor ends the drain; only an empty receive
                    // buffer (c = -1) stops the loop.
                    if (c > 0)
                    {
                        if (c == 10 || c == 13)
                        {
                            // A line is parsed only if it is exactly 20 characters long before the
                            // CR or LF. Either way the line is then cleared.
                            if (strMF.Length == strMFLen)
                            {
                                // Example: a 20-character line whose first field is " 12.5" gives
                                // 12.5, which is added to the statistics. flow then takes the
                                // updated average, not the raw 12.5.
                                List<string> li = (strMF.Split(';')).ToList();
                                li[0] = li[0].Trim();
                                // The value is the first field before ';', with '.' as decimal mark.
                                float flow1;
                                if (float.TryParse(li[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out flow1))
                                {
                                    SignalStatistics.Add(flow1);
                                    flow = (float)SignalStatistics.Average;
                                    if (flow > MaxFlow)
                                    {
                                        MaxFlow = flow;
                                    }
                                    if (flow < MinFlow)
                                    {
                                        MinFlow = flow;
                                    }

                                    // A good value clears the error, refills commRetry and
                                    // restarts the silence timer; an unparsable line changes none
                                    // of these.
                                    bError = false;
                                    commRetry = MAX_COMM_RETRY;
                                    MessageTimer.Restart();
                                }
                            }
                            strMF = "";
                        }
                        else
                        {
                            strMF += ((char)c).ToString();
                            // A 21st character without a line end discards the buffer, so overlong
                            // lines are never parsed.
                            if (strMF.Length > strMFLen)
                            {
                                strMF = "";
                            }
                        }
                    }
                    if (c < 0)
                    {
                        break;
                    }
                }
                while (TheSerialPort.IsOpen);
            }
            else
            {
                bError = true;
            }

            // After 2000 ms without a good value the error is raised and the timer restarted for
            // the next count. commRetry drops toward zero, which makes the task reopen the port.
            if (MessageTimer.ElapsedMilliseconds > 2000)
            {
                bError = true;
                MessageTimer.Restart();
                if (commRetry > 0)
                {
                    commRetry--;
                }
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
        public override void resetMaxMin()
        {
            // Starts a new tracking window at the current smoothed flow.
            MaxFlow = flow;
            MinFlow = flow;
        }

        public override double getRaw()
        {
            // Smoothed but uncalibrated flow.
            return flow;
        }

        public override double getValue()
        {
            // Subtracts the calibration error looked up at the current smoothed flow. Example:
            // flow 10.0 with error 0.2 gives 9.8; without a calibration the smoothed flow is
            // returned.
            if (StdCalibration != null)
            {
                double error = StdCalibration.getError(flow);

                return flow - error;
            }
            return flow;
        }
    }
}
