/*
 * Runs a device link over a serial port in a background task and exposes blocking request methods
 * to callers on other threads. The task walks eSerialMode to choose a port (cycling through the
 * sorted port names when auto-detection is on). It opens the port at 9600 baud, sends a text
 * command, reopens at 115200 baud and sends it again before entering the binary session. In that
 * session poll feeds received bytes to cTexNET and drives eRequestMState: first a serial number,
 * version and model handshake, then an endless cycle of pressure and raw readings. Public methods
 * hand a single request to the task through the shared NewRequest and RequestStatus fields, then
 * spin until the task marks it succeeded or failed. Connect must run first, and the interpolation
 * methods pick their wire format from the Version read during the handshake.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.ComponentModel;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LandaTra;
using QuadraticInterpolation;
using OBMETIA.Tools;

namespace DorsaTra {
    public partial class cREPiTEXNet : cREPiTEXNetProperties {
        /// <summary>
        /// Signature of OnConnect handlers; the sender is this instance, and the args object is
        /// created fresh for each handler call.
        /// </summary>
        public delegate void REPiTEXNetEvent(object sender, REPiTEXNetEventArgs e);

        /// <summary>
        /// Connection stages handled by task, in the order a connection normally passes through
        /// them: closed, port selection, open at 9600 baud, wait for the text command to drain,
        /// reopen at 115200 baud, then the binary session where poll runs.
        /// </summary>
        private enum eSerialMode : int {
            eCLOSED,
            eSETUP,
            eOPEN_CLI,
            eWAIT_SEND_TEXTNET,
            eOPEN_TEXNET,
            eTEXNET
        } //;

        /// <summary>
        /// Steps of the request cycle driven by poll. Each send state queues one request and moves
        /// to its answer state; the answer state waits until TexNET is no longer waiting for an
        /// answer. The first three pairs form the handshake, the FLOW and RAW pairs repeat, and the
        /// USER pair is slotted in only after a RAW answer.
        /// </summary>
        private enum eRequestMState : int {
            eSERIAL_NUMBER,
            eSERIAL_NUMBER_ANSWER,
            eVERSION,
            eVERSION_ANSWER,
            eMODEL,
            eMODEL_ANSWER,
            eFLOW,
            eFLOW_ANSWER,
            eRAW,
            eRAW_ANSWER,
            eUSER_REQUEST,
            eUSER_ANSWER
        } //;

        /// <summary>
        /// Hand-off between a caller thread and the task thread. A caller sets eNEW_REQUEST after
        /// filling NewRequest; poll turns it into eWAITTING when sent, then into eSUCCESS or eFAIL.
        /// Callers only wait while the value is eNEW_REQUEST or eWAITTING, so a finished status
        /// stays in place until the next request overwrites it.
        /// </summary>
        private enum eRequestStatus : int {
            eSTANDBY,
            eNEW_REQUEST,
            eWAITTING,
            eSUCCESS,
            eFAIL
        } //;

        /// <summary>
        /// One-byte opcodes sent as the first field of each request. Every answer state in poll
        /// compares the answer's opcode with the one it sent and treats a different opcode as a
        /// mismatch.
        /// </summary>
        private static class cREPiTEXNetOpcodes {
            public static readonly byte OPC_READ_PRESSURE                              = (byte)'P';
            public static readonly byte OPC_READ_PRESSURE_2                            = (byte)'Q';
            public static readonly byte OPC_READ_RAW                                   = (byte)'R';
            public static readonly byte OPC_SET_CURVE_INFO                             = (byte)'E';
            public static readonly byte OPC_GET_CURVE_INFO                             = (byte)'e';
            public static readonly byte OPC_SET_MODEL                                  = (byte)'M';
            public static readonly byte OPC_GET_MODEL                                  = (byte)'m';
            public static readonly byte OPC_SET_SERIAL_NUMBER                          = (byte)'N';
            public static readonly byte OPC_GET_SERIAL_NUMBER                          = (byte)'n';
            public static readonly byte OPC_SAVE                                       = (byte)'S';
            public static readonly byte OPC_GET_VERSION                                = (byte)'v';
            public static readonly byte OPC_STATUS                                     = (byte)'h';
            public static readonly byte OPC_LOCK                                       = (byte)'L';
            public static readonly byte OPC_UNLOCK                                     = (byte)'l';
            public static readonly byte OPC_SET_INTERPOLATION_QUADRATIC                = (byte)'J';
            public static readonly byte OPC_GET_INTERPOLATION_QUADRATIC                = (byte)'j';
            public static readonly byte OPC_SET_SETPOINT                               = (byte)'T';
            public static readonly byte OPC_GET_SETPOINT                               = (byte)'t';
            public static readonly byte OPC_RUN                                        = (byte)'G';
            public static readonly byte OPC_PAUSE                                      = (byte)'H';
            public static readonly byte OPC_STOP                                       = (byte)'X';
            public static readonly byte OPC_SET_FEEDBLEED                              = (byte)'B';
            public static readonly byte OPC_GET_FEEDBLEED                              = (byte)'b';
            public static readonly byte OPC_SET_CONFIGURATION                          = (byte)'C';
            public static readonly byte OPC_GET_CONFIGURATION                          = (byte)'c';
            public static readonly byte OPC_SET_THCOMP                                 = (byte)'D';
            public static readonly byte OPC_GET_THCOMP                                 = (byte)'d';
            public static readonly byte OPC_RAMP                                       = (byte)'a';
            public static readonly byte OPC_GET_FACTOR                                 = (byte)'F';
            public static readonly byte OPC_SET_FACTOR                                 = (byte)'f';
            public static readonly byte OPC_GET_FACTOR_2                               = (byte)'I';
            public static readonly byte OPC_SET_FACTOR_2                               = (byte)'i';
            public static readonly byte OPC_ZERO                                       = (byte)'z';
            public static readonly byte OPC_SET_INTERPOLATION_QUADRATIC_SINGLE         = (byte)'K';
            public static readonly byte OPC_GET_INTERPOLATION_QUADRATIC_SINGLE         = (byte)'k';
            public static readonly byte OPC_SET_AUTOTUNING                             = (byte)'A';
        }//;

        /// <summary>
        /// Wire image of one quadratic segment: three 4-byte floats and one 4-byte int laid out in
        /// order, so Marshal.SizeOf gives 16 and the interpolation methods pack segments at 16-byte
        /// strides after a 2-byte header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
        private struct tInterpolQuadraticCurve {
            public float coefA;
            public float coefB;
            public float coefC;
            public int begin;
        } //;

        SerialPort TheSerialPort = null;
        Task TheTask = null;
        /// <summary>
        /// Polled by the loop in task; setting it true makes the loop exit after its current pass.
        /// </summary>
        bool TaskEnd = false;
        Action TaskAction = null;
        cTexNET TexNET = null;
        /// <summary>
        /// Single request slot shared by all caller methods and poll. After a successful user
        /// answer, poll replaces Msg and Length with the device's answer, so callers read their
        /// result from this same object.
        /// </summary>
        cTexNET.cMessage NewRequest = null;

        eSerialMode SerialMode = eSerialMode.eCLOSED;
        /// <summary>
        /// Overwritten with eSERIAL_NUMBER when the binary session opens, so every session starts
        /// with the handshake whatever this initial value is.
        /// </summary>
        eRequestMState RequestMState = eRequestMState.eFLOW;
        eRequestStatus RequestStatus = eRequestStatus.eSTANDBY;

        /// <summary>
        /// Set by Disconnect so the task forces eCLOSED on its next pass even if another state was
        /// set concurrently; the eCLOSED branch clears it again.
        /// </summary>
        bool bDisconnect = false;
        /// <summary>
        /// Set once by Init; nothing in this class sets it back to false, so after the first
        /// Connect the task keeps running and the request methods keep accepting calls.
        /// </summary>
        bool bActive = false;
        bool bBypassStandarization = false;
        double localStandarizationValue = 1;
        double localOffsetValue = 0;

        public bool bSpecialCodeFilter          = false;
        /// <summary>
        /// When true, the serial number read in the handshake must be free or already held by this
        /// instance in the shared assignment table, otherwise the port is dropped and the next one
        /// is tried.
        /// </summary>
        public bool AssignSerialNumber          = false;
        /// <summary>
        /// Special codes allowed to connect. Null means every code is accepted; a code found in
        /// specialCodeToReject is refused even if it is listed here.
        /// </summary>
        public List<string> specialCodeToAccept = null;
        public List<string> specialCodeToReject = null;
        /// <summary>
        /// Chooses which pressure-read opcode the FLOW step sends and expects back; both variants
        /// are decoded with the same 20-byte layout.
        /// </summary>
        public bool bSensorOrderByModel = false;

        /// <summary>
        /// Shared body of both public constructors. It creates the local and remote sensor property
        /// objects, the port object, the two pressure sensors and the temperature sensor. It also
        /// picks up the shared assignment table and the feed/bleed settings, and resets the state
        /// machines to their idle values.
        /// </summary>
        void Constructor() {
            _LocalSensorProperties = new cREPiTEXNetSensorProperties();
            _RemoteSensorProperties = new cREPiTEXNetSensorProperties();
            TheSerialPort = new SerialPort();
            
            RequestMState = eRequestMState.eFLOW;
            bActive = false;
            RequestStatus = eRequestStatus.eSTANDBY;
            SerialMode = eSerialMode.eCLOSED;
            bBypassStandarization = false;
            localStandarizationValue = 1;
            localOffsetValue = 0;

            _Sensor = new cPressureSensor();
            // Stability thresholds for the local pressure signal; the remote sensor below gets the
            // same three values.
            _Sensor.SignalStatistics.RateToConsiderStable       = 0.2;
            _Sensor.SignalStatistics.DeltaToConsiderStable      = 0.2;
            _Sensor.SignalStatistics.TimeToConsiderStable       = 2000;

            _SensorRemote = new cPressureSensor();
            _SensorRemote.SignalStatistics.RateToConsiderStable     = 0.2;
            _SensorRemote.SignalStatistics.DeltaToConsiderStable    = 0.2;
            _SensorRemote.SignalStatistics.TimeToConsiderStable     = 2000;
            
            _TemperatureSensor = new cTemperatureSensor();
            // Shared table consulted in the serial-number step and cleaned by RemoveAssignment in
            // the finalizer, the model rejection path and Unassign.
            REPiTEXNetAssignment = cREPiTEXNetAssignment.Instance;
            _FeedBleedConfig = new cREPiTEXNetFeedBleed();

        }

        /// <summary>
        /// Open attempts left before giving up on the current port. On each failed open it drops
        /// from 3 to 0; a failure at 0 resets it to 3 and returns to eSETUP, so a port gets four
        /// failed attempts before the next one is chosen.
        /// </summary>
        int portOpenRetry = 3;

        /// <summary>
        /// Starts true and is set true on every connection failure; successful answers clear it.
        /// While it is true, poll fails any request still marked eNEW_REQUEST instead of sending
        /// it.
        /// </summary>
        bool bError = true;

        [DisplayName("Porta Serial")]
        public string SerialPort {
            get { return _SerialPort; }
            set {
                if (value != _SerialPort) {
                    _SerialPort = value;
                    if (_SerialPort != null) {
                        try {
                            // Captured before Disconnect, which always sets the status to
                            // eDISCONNECTED, so the reconnect decision reflects the state before
                            // the change.
                            bool bwasOpen = (ConnectionStatus != eConnectionStatus.eDISCONNECTED);
                            Disconnect();
                            portIdx             = -1;
                            AutoDetectPort      = false;
                            TheSerialPort.PortName = _SerialPort;
                            if (bwasOpen)
                                Connect();
                        } catch {
                            // Porta não existe...
                        }
                    }
                    else {
                        // A null name turns auto-detection back on and resets the index so the
                        // next eSETUP starts at the first port in the sorted list. The current
                        // connection is left as it is.
                        portIdx = -1;
                        AutoDetectPort = true;
                    }
                    NotifyPropertyChanged("SerialPort");
                }
            }
        } //;
        /// <summary>
        /// Position in the sorted port list used by auto-detection; -1 means no port has been
        /// chosen yet or none was found.
        /// </summary>
        int portIdx = -1;

        bool AutoDetectPort = true;

        [DisplayName("Conexão")]
        public DorsaTra.eConnectionStatus ConnectionStatus {
            get { return _ConnectionStatus; }
            protected set {
                if (value != _ConnectionStatus) {
                    _ConnectionStatus = value;
                    NotifyPropertyChanged("ConnectionStatus");
                }
            }
        }

        [Category("Sensor de pressão U7")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public cPressureSensor Sensor {
            get { return _Sensor; }
            private set {
                if (value != _Sensor) {
                    _Sensor = value;
                    NotifyPropertyChanged("Sensor");
                }
            }
        }

        [Category("Sensor de pressão SENSOR_AUX")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public cPressureSensor SensorRemote {
            get { return _SensorRemote; }
            private set {
                if (value != _SensorRemote) {
                    _SensorRemote = value;
                    NotifyPropertyChanged("SensorRemote");
                }
            }
        }

        [Category("Sensor de temperatura")]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public cTemperatureSensor TemperatureSensor {
            get { return _TemperatureSensor; }
            private set {
                if (value != _TemperatureSensor) {
                    _TemperatureSensor = value;
                    NotifyPropertyChanged("TemperatureSensor");
                }
            }
        }

        [DisplayName("Speed")]
        public float Speed {
            get {
                return _Speed;
            }
            protected set {
                if (value != _Speed)
                {
                    _Speed = value;
                    NotifyPropertyChanged("Speed");
                }
            }
        }

        [DisplayName("Acceleration")]
        public float Acceleration {
            get {
                return _Acceleration;
            }
            protected set {
                if (value != _Acceleration)
                {
                    _Acceleration = value;
                    NotifyPropertyChanged("Acceleration");
                }
            }
        }

        public bool BypassStandarization {
            get {
                return bBypassStandarization;
            }
            set {
                bBypassStandarization = value;
            }
        }

        /// <summary>
        /// Name the port object is actually using. With auto-detection on, this follows the scan
        /// and can differ from the SerialPort property.
        /// </summary>
        public string CurrentSerialPort {
            get {
                return TheSerialPort.PortName;
            }
        }
        [NonSerialized]
        cREPiTEXNetAssignment REPiTEXNetAssignment;

        string _SerialPort;
        eConnectionStatus _ConnectionStatus;
        cPressureSensor _Sensor;
        cPressureSensor _SensorRemote;
        cTemperatureSensor _TemperatureSensor;
        float _Speed;
        float _Acceleration;



        public cREPiTEXNet() {
            Constructor();
        }
        public cREPiTEXNet(object Owner) : base(Owner) {
            Constructor();
        }

        /// <summary>
        /// Removes this instance from the shared assignment table and, if the task is still
        /// running, sets TaskEnd so its loop stops.
        /// </summary>
        ~cREPiTEXNet() {
            REPiTEXNetAssignment.RemoveAssignment(this);
            if (TheTask != null) {
                if (TheTask.Status == TaskStatus.Running) {
                    TaskEnd = true;
                    Task.Delay(100);
                }
            }
        }

        /// <summary>
        /// Starts the background loop once: a new cTexNET protocol object is created before the
        /// task starts, and bActive keeps later calls from starting a second task.
        /// </summary>
        public void Init() {
            if (!bActive) {
                TexNET      = new cTexNET();
                TaskAction  = task;
                TheTask     = new Task(TaskAction);
                TaskEnd     = false;
                TheTask.Start();
                bActive     = true;
            }
        }

        /// <summary>
        /// Only stores the accept and reject lists and the assignment flag; nothing is opened here.
        /// The values take effect at the next handshake, for example after calling the
        /// parameterless Connect.
        /// </summary>
        public void Connect(List<string> specialCodeToAccept, List<string> specialCodeToReject, bool AssignSerialNumber) {
            this.specialCodeToAccept = specialCodeToAccept;
            this.specialCodeToReject = specialCodeToReject;
            this.AssignSerialNumber = AssignSerialNumber;
        }

        /// <summary>
        /// Starts the task if needed, then sends the state machine to eSETUP with a fresh retry
        /// budget. It also clears the statistics of all sensors, so readings from an earlier
        /// session do not mix with the new one.
        /// </summary>
        public void Connect() {
            bDisconnect = false;
            if (!bActive)
                Init();

            if (bActive) {
                SerialMode      = eSerialMode.eSETUP;
                portOpenRetry   = 3;
                Sensor.SignalStatistics.Reset();
                Sensor.RawStatistics.Reset();
                Sensor.ResetStatistics();
                SensorRemote.SignalStatistics.Reset();
                SensorRemote.RawStatistics.Reset();
                SensorRemote.ResetStatistics();
                TemperatureSensor.ResetStatistics();
                ConnectionStatus = eConnectionStatus.eCONNECTING;
            }
        }

        /// <summary>
        /// Closes the port directly from the caller's thread and marks the link closed. The task
        /// sees bDisconnect on its next pass, stays in eCLOSED and fails any pending request.
        /// </summary>
        public void Disconnect() {
            if (bActive) 
                if (TheSerialPort.IsOpen)
                    TheSerialPort.Close();
            bDisconnect     = true;
            SerialMode      = eSerialMode.eCLOSED;
            ConnectionStatus = eConnectionStatus.eDISCONNECTED;
        }

        public bool isActive() {
            return bActive;
        }

        /// <summary>
        /// Body of the background task: one state step every 10 ms until TaskEnd is set. Port
        /// opening, closing and all protocol traffic happen here, so the public request methods
        /// never touch the port directly.
        /// </summary>
        void task() {
            while (!TaskEnd) {
                // Gives a pending Disconnect priority over whatever state another step or a caller
                // set since.
                if (bDisconnect) {
                    SerialMode = eSerialMode.eCLOSED;
                }
                // Outside the binary session no answer can come, so a request that is queued or
                // in flight fails at once instead of waiting for a device that is not there.
                if ((SerialMode != eSerialMode.eTEXNET) && ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING))) {
                    RequestStatus = eRequestStatus.eFAIL;
                }
                switch (SerialMode) {
                    // Idle state: the port is closed, pending requests are failed, and the loop
                    // stays here until Connect moves it to eSETUP.
                    case eSerialMode.eCLOSED:
                        if (TheSerialPort.IsOpen) {
                            TheSerialPort.Close();
                        }
                        bError = true;
                        bDisconnect = false;
                        if ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                            RequestStatus = eRequestStatus.eFAIL;
                        }
                        ConnectionStatus = eConnectionStatus.eDISCONNECTED;
                        break;

                    // Always starts from a closed port. With auto-detection on, it advances to the
                    // next port name in the list; with a fixed port, it keeps the name set through
                    // the SerialPort property.
                    case eSerialMode.eSETUP:
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                        if (TheSerialPort.IsOpen) {
                            TheSerialPort.Close();
                        }
                        if (AutoDetectPort) {                              //Auto detecção de porta serial
                            try {
                                List<String> spList = new List<String>(System.IO.Ports.SerialPort.GetPortNames());
                                if ((spList != null) && (spList.Count > 0)) {    //Se existe portas seriais
                                    // Sorting keeps the scan order stable between passes even if
                                    // the port names are listed in a different order. It sorts as
                                    // strings, so for example "COM10" comes before "COM2".
                                    spList.Sort();
                                    // Example: with ports A, B and C, the first pass takes index 0
                                    // (A), each return here after a failure or a rejection moves
                                    // to B and then C, and past the end it wraps back to A.
                                    if (portIdx < 0) {
                                        portIdx = 0;
                                    } else {
                                        portIdx++;
                                    }
                                    if (portIdx >= spList.Count) {
                                        portIdx = 0;
                                    }
                                    TheSerialPort.PortName = spList[portIdx];
                                } else {                                    //Não existe portas seriais
                                    portIdx = -1;
                                }
                            } catch {
                                portIdx = -1;
                            }
                        }
                        SerialMode = eSerialMode.eOPEN_CLI;
                        break;
                    
                    // First open, at 9600 baud. With auto-detection on and no port found (portIdx
                    // < 0), this state does nothing and stays here until a new Connect sends it
                    // back to eSETUP.
                    case eSerialMode.eOPEN_CLI:
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                        if ((portIdx >= 0) || (!AutoDetectPort)) {
                            if (!TheSerialPort.IsOpen) {
                                // Pause of 200 ms before each open attempt at the slow rate.
                                System.Threading.Thread.Sleep(200);
                                try {
                                    TheSerialPort.BaudRate = 9600;
                                    TheSerialPort.Open();
                                } catch {
                                    bError = true;
                                    if (portOpenRetry == 0) {
                                        portOpenRetry = 3;
                                        SerialMode = eSerialMode.eSETUP;
                                    } else {
                                        portOpenRetry--;
                                    }
                                }
                            } else {
                                // If the port is somehow already open here, it is closed so that
                                // the next pass reopens it with the 9600 baud setting just
                                // applied.
                                TheSerialPort.Close();
                            }
                            if (TheSerialPort.IsOpen) {
                                // The text command goes out at 9600 baud; the port is reopened at
                                // 115200 only after this write has fully left the output buffer.
                                TheSerialPort.Write("texnet\r\n");
                                SerialMode = eSerialMode.eWAIT_SEND_TEXTNET;
                            }
                        }
                        break;
                   
                    case eSerialMode.eWAIT_SEND_TEXTNET:
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                        // Closing before BytesToWrite reaches zero could discard the command still
                        // queued, so the state polls every 10 ms until the buffer is empty.
                        if (TheSerialPort.BytesToWrite == 0) {
                            TheSerialPort.Close();
                            portOpenRetry = 3;
                            SerialMode = eSerialMode.eOPEN_TEXNET;
                        }
                        break;
                 
                    // Second open, at 115200 baud, with the same retry counting as eOPEN_CLI. The
                    // same text command is sent again once the port is open.
                    case eSerialMode.eOPEN_TEXNET:
                        ConnectionStatus = eConnectionStatus.eCONNECTING;
                        if (!TheSerialPort.IsOpen) {
                            try {
                                TheSerialPort.BaudRate = 115200;
                                TheSerialPort.Open();
                            } catch {
                                bError = true;
                                if (portOpenRetry == 0) {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                } else {
                                    portOpenRetry--;
                                }
                            }
                        } else {
                            TheSerialPort.Close();
                        }
                        if (TheSerialPort.IsOpen) {
                            TheSerialPort.Write("texnet\r\n");
                            SerialMode = eSerialMode.eTEXNET;
                            // Each new binary session restarts the request cycle at the
                            // serial-number request, so identity, version and model are read again
                            // after every reconnect.
                            RequestMState = eRequestMState.eSERIAL_NUMBER;
                        }
                        break;
                    case eSerialMode.eTEXNET:
                        // A port that closed underneath the session (for example by Disconnect
                        // from another thread or a lost device) sends the machine back to port
                        // selection instead of polling a closed port.
                        if (!TheSerialPort.IsOpen) {
                            portOpenRetry = 3;
                            SerialMode = eSerialMode.eSETUP;
                            bError = true;
                            ConnectionStatus = eConnectionStatus.eCONNECTING;
                        } else {
                            poll();                                     //Comunicação PROPRIAMENTE DITA!!!
                        }
                        break;
                }
                // Fixed 10 ms pause per pass; it also sets the pace of one request-cycle step per
                // pass in eTEXNET.
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// One step of the binary session. It first moves every waiting byte into TexNET, then
        /// advances eRequestMState by one step. Readings are pushed into the sensor objects, and
        /// user requests are answered through NewRequest and RequestStatus.
        /// </summary>
        void poll() {
            int i = -1;
            try {
                if (TheSerialPort.IsOpen) {
                    // Reads one byte per pass and repeats while a byte was read. When nothing is
                    // waiting, the value -1 is still passed once, so TexNET gets a call on every
                    // poll even when the line is idle.
                    do {
                        try {
                            if (TheSerialPort.BytesToRead > 0) {
                                i = TheSerialPort.ReadByte();
                            } else {
                                i = -1;
                            }
                        } catch {
                            i = -1;
                        } finally {
                            // In finally so that TexNET is driven and any outgoing bytes are
                            // written even when ReadByte throws. Outgoing data is acknowledged
                            // with dataSent only after Write returns.
                            TexNET.messagePoll(i);
                            TexNET.process();
                            byte[] d = TexNET.getDataToSend();
                            if ((d != null) && (d.Length > 0)) {
                                TheSerialPort.Write(d, 0, d.Length);
                                TexNET.dataSent();
                            }
                        }
                    } while ((i >= 0) && (TheSerialPort.IsOpen));
                }
            } catch {
            }

            // A request queued while the link is in an error state is failed before the switch
            // below could pick it up.
            if (bError)
                if (RequestStatus == eRequestStatus.eNEW_REQUEST) {
                    RequestStatus = eRequestStatus.eFAIL;
                }
            if (TheSerialPort.IsOpen) {
                switch (RequestMState) {
                    // Handshake start: asks for the serial number. Later steps move on only after
                    // each answer checks out.
                    case eRequestMState.eSERIAL_NUMBER: {       //Envia solicitação do Serial Number
                            TexNET.sendRequest(cREPiTEXNetOpcodes.OPC_GET_SERIAL_NUMBER);
                            RequestMState = eRequestMState.eSERIAL_NUMBER_ANSWER;
                        }
                        break;
                    case eRequestMState.eSERIAL_NUMBER_ANSWER: {//Recupera e verifica resposta da solicitação do Serial Number
                            byte opcode;
                            byte[] msg;
                            int length;
                            // Each answer state waits in place across polls while TexNET still
                            // expects an answer. Once it stops waiting, getAnswer either yields a
                            // reply or reports that none came, and the second case restarts port
                            // selection.
                            if (!TexNET.isWaitingAnswer()) {
                                if (TexNET.getAnswer(out opcode, out msg, out length)) {
                                    if (msg != null) {
                                        if (opcode == cREPiTEXNetOpcodes.OPC_GET_SERIAL_NUMBER) {

                                            String SerialNumber = null;
                                            if (msg != null) {
                                                // The serial number takes the first 11 bytes of the
                                                // answer as ASCII with NUL padding removed; for
                                                // example, "AB123" followed by six NULs becomes
                                                // "AB123".
                                                SerialNumber = Encoding.ASCII.GetString(msg, 0, 11).Replace("\0", string.Empty);
                                            }
                                            bool bSerialNumberAssigned = false;
                                            // With assignment on, a number already held by another
                                            // instance is refused. The port is then dropped and
                                            // eSETUP, with auto-detection, moves on, which lets
                                            // several instances each claim a different device.
                                            if (AssignSerialNumber) {
                                                cREPiTEXNetAssignment.eAssignResult assignResult = REPiTEXNetAssignment.IsAssigned(this, SerialNumber);
                                                if (assignResult == cREPiTEXNetAssignment.eAssignResult.eIsFreeToAssign) {
                                                    this.SerialNumber = SerialNumber;
                                                    REPiTEXNetAssignment.Assign(this);
                                                    bSerialNumberAssigned = true;
                                                } else if (assignResult == cREPiTEXNetAssignment.eAssignResult.eIsAssignedToThisREPiTEXNet) {
                                                    this.SerialNumber = SerialNumber;
                                                    bSerialNumberAssigned = true;
                                                } else {
                                                    bSerialNumberAssigned = false;
                                                }
                                            } else {
                                                this.SerialNumber = SerialNumber;
                                                bSerialNumberAssigned = true;
                                            }

                                            if (bSerialNumberAssigned) {
                                                bError = false;
                                                RequestMState = eRequestMState.eVERSION;
                                                REPiTEXNetAssignment.Assign(this);
                                            } else {
                                                // Rejected identity: back to port selection with a
                                                // fresh retry budget.
                                                portOpenRetry = 3;
                                                SerialMode = eSerialMode.eSETUP;
                                                bError = true;
                                            }
                                        } else {
                                            // An answer with another opcode is not treated as an
                                            // error; the serial-number request is simply sent
                                            // again on the next poll.
                                            RequestMState = eRequestMState.eSERIAL_NUMBER;
                                        }
                                    } else {
                                        portOpenRetry = 3;
                                        SerialMode = eSerialMode.eSETUP;
                                        bError = true;
                                    }
                                } else if (SerialMode != eSerialMode.eCLOSED) {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                    bError = true;
                                }
                            }
                        }
                        break;
                    case eRequestMState.eVERSION: {             //Envia requisição da versão do firmware
                            TexNET.sendRequest(cREPiTEXNetOpcodes.OPC_GET_VERSION);
                            RequestMState = eRequestMState.eVERSION_ANSWER;
                        }
                        break;
                    case eRequestMState.eVERSION_ANSWER: {      //Recupera e verifica a resposta da solicitação da versão
                            byte opcode;
                            byte[] msg;
                            int length;
                            if (!TexNET.isWaitingAnswer()) {
                                if (TexNET.getAnswer(out opcode, out msg, out length)) {
                                    if (opcode == cREPiTEXNetOpcodes.OPC_GET_VERSION) {
                                        Version = Encoding.ASCII.GetString(msg, 0, 10).Replace("\0", string.Empty);                              
                                        bError = false;
                                        RequestMState = eRequestMState.eMODEL;
                                        
                                    } else {
                                        RequestMState = eRequestMState.eVERSION;
                                    }
                                } else if (SerialMode != eSerialMode.eCLOSED) {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                    bError = true;
                                }
                            }
                        }
                        break;
                    case eRequestMState.eMODEL: {               //Envia solicitação do modelo
                            TexNET.sendRequest(cREPiTEXNetOpcodes.OPC_GET_MODEL);
                            RequestMState = eRequestMState.eMODEL_ANSWER;
                        }
                        break;
                    case eRequestMState.eMODEL_ANSWER: {        //Recupera e verifica a resposta da solicitação do modelo
                            byte opcode;
                            byte[] msg;
                            int length;
                            if (!TexNET.isWaitingAnswer()) {
                                if (TexNET.getAnswer(out opcode, out msg, out length)) {
                                    if (opcode == cREPiTEXNetOpcodes.OPC_GET_MODEL) {
                                        // The model string comes from 20 bytes of the answer. The
                                        // range from cREPiTEXNetModel is applied to both pressure
                                        // sensors before the special-code check, so it is set even
                                        // for a model that is then refused.
                                        String model = Encoding.ASCII.GetString(msg, 0, 20).Replace("\0", string.Empty);
                                        cREPiTEXNetModel theREPiTEXNetModel = new cREPiTEXNetModel();
                                        theREPiTEXNetModel.setModel(model);
                                        Sensor.SetRange((float)theREPiTEXNetModel.getRange());
                                        SensorRemote.SetRange((float)theREPiTEXNetModel.getRange());
                                        String specialCode = theREPiTEXNetModel.getSpecialCode().Replace("\0", string.Empty);
                                        bool bSpecialCodeAccept = false;
                                        // Example: with accept list {"X"} and no reject list, code
                                        // "Y" is refused; with no accept list and reject list
                                        // {"Y"}, code "Y" is also refused, and any other code
                                        // passes.
                                        if (specialCodeToAccept != null) {
                                            if (specialCodeToAccept.Contains(specialCode))
                                                bSpecialCodeAccept = true;
                                        } else
                                            bSpecialCodeAccept = true;
                                        if (specialCodeToReject != null) {
                                            if (specialCodeToReject.Contains(specialCode))
                                                bSpecialCodeAccept = false;
                                        }
                                        if (bSpecialCodeAccept) {
                                            Model = model;
                                            bError = false;
                                            RequestMState = eRequestMState.eFLOW;
                                        } else {
                                            // A refused device gives up the serial number it may
                                            // have claimed in the previous step, so another
                                            // instance can take it.
                                            REPiTEXNetAssignment.RemoveAssignment(this);
                                            portOpenRetry = 3;
                                            SerialMode = eSerialMode.eSETUP;
                                            bError = true;
                                        }
                                    } else {
                                        RequestMState = eRequestMState.eMODEL;
                                    }
                                } else if (SerialMode != eSerialMode.eCLOSED) {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                    bError = true;
                                }
                                // Only an accepted model (which set eFLOW) connects; a rejected,
                                // missing or mismatched answer leaves the port or asks again.
                                if (RequestMState == eRequestMState.eFLOW) {
                                ConnectionStatus = eConnectionStatus.eCONNECTED;
                                // The delegate is copied into a local first, so a handler removed
                                // on another thread during the loop does not leave a null
                                // reference behind.
                                REPiTEXNetEvent _OnConnect = OnConnect;
                                if (_OnConnect != null) {       //Notifica a conexão do TexNET.
                                    foreach (REPiTEXNetEvent theDelegate in _OnConnect.GetInvocationList()) {
                                        System.ComponentModel.ISynchronizeInvoke _SyncInvoke;
                                        // Handlers are marshalled to the Owner's thread when an
                                        // Owner implementing ISynchronizeInvoke was given,
                                        // otherwise to the handler target's own. BeginInvoke does
                                        // not wait, while the direct call runs the handler on the
                                        // task thread and blocks polling until it returns.
                                        if (Owner == null) {
                                            _SyncInvoke = theDelegate.Target as System.ComponentModel.ISynchronizeInvoke;
                                        } else {
                                            _SyncInvoke = Owner as System.ComponentModel.ISynchronizeInvoke;
                                        }
                                        if ((_SyncInvoke != null) && (_SyncInvoke.InvokeRequired)) {    //Faz chamada do delegado, sincronizada no thread do objeto sincronizado.
                                            _SyncInvoke.BeginInvoke(theDelegate, new object[] { this, new REPiTEXNetEventArgs() });
                                        } else {    //Faz a chamada do delegado.
                                            theDelegate.DynamicInvoke(new object[] { this, new REPiTEXNetEventArgs() });
                                        }
                                    }
                                }
                                }
                            }
                        }
                        break;
                    // Start of the repeating reading cycle: a pressure read, then a raw read, then
                    // back here unless a user request is pending.
                    case eRequestMState.eFLOW: {                //Envia solicitação de leitura dos sensores
                            if(bSensorOrderByModel) {
                                TexNET.sendRequest(cREPiTEXNetOpcodes.OPC_READ_PRESSURE_2);
                            } else {
                                TexNET.sendRequest(cREPiTEXNetOpcodes.OPC_READ_PRESSURE);
                            }
                            RequestMState = eRequestMState.eFLOW_ANSWER;
                        }
                        break;
                    case eRequestMState.eFLOW_ANSWER: {         //Recupera e verifica resposta da solicitação dos sensores
                            byte opcode;
                            byte[] msg;
                            int length;
                            if (!TexNET.isWaitingAnswer()) {
                                if (TexNET.getAnswer(out opcode, out msg, out length)) {
                                    bool op;
                                    if (bSensorOrderByModel) {
                                        // At least 20 bytes are needed, which is five 4-byte
                                        // floats: local pressure, remote pressure, temperature,
                                        // speed and acceleration, at offsets 0, 4, 8, 12 and 16.
                                        op = (opcode == cREPiTEXNetOpcodes.OPC_READ_PRESSURE_2) && (length >= 20);
                                    } else {
                                        op = (opcode == cREPiTEXNetOpcodes.OPC_READ_PRESSURE) && (length >= 20);
                                    }
                                    if (op) {
                                        float theReading;
                                        // The floats are decoded with BitConverter, so they use
                                        // the byte order of this machine; on a little-endian PC
                                        // this is little-endian.
                                        theReading = BitConverter.ToSingle(msg, 0);
                                        Sensor.ProcessPressure(theReading);
                                        theReading = BitConverter.ToSingle(msg, 4);
                                        SensorRemote.ProcessPressure(theReading);
                                        theReading = BitConverter.ToSingle(msg, 8);
                                        TemperatureSensor.ProcessTemperature(theReading);                                   
                                        theReading = BitConverter.ToSingle(msg, 12);
                                        Speed = theReading;
                                        theReading = BitConverter.ToSingle(msg, 16);
                                        Acceleration = theReading;

                                        bError = false;
                                        ConnectionStatus = eConnectionStatus.eCONNECTED;
                                    }
                                } else if (SerialMode != eSerialMode.eCLOSED) {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                    bError = true;
                                }
                                // The cycle moves on to the raw read whatever the answer was; a
                                // short or mismatched answer is ignored and only a missing answer
                                // forces a reconnect.
                                RequestMState = eRequestMState.eRAW;
                            }
                        }
                        break;
                    case eRequestMState.eRAW: {                 //Envia solicitação de leitura da leitura bruta do sensor
                                TexNET.sendRequest(cREPiTEXNetOpcodes.OPC_READ_RAW);
                                RequestMState = eRequestMState.eRAW_ANSWER;
                            }
                        break;
                    case eRequestMState.eRAW_ANSWER: {          //Recupera e verifica resposta da solicitação da leitura bruta do sensor
                            byte opcode;
                            byte[] msg;
                            int length;
                            if (!TexNET.isWaitingAnswer()) {
                                if (TexNET.getAnswer(out opcode, out msg, out length)) {
                                    // Raw answer: at least 12 bytes, holding three floats for the
                                    // local raw value, the remote raw value and temperature. The
                                    // temperature sensor is therefore updated twice per cycle.
                                    if ((opcode == cREPiTEXNetOpcodes.OPC_READ_RAW) && (length >= 12)) {
                                        float theReading = BitConverter.ToSingle(msg, 0);
                                        Sensor.ProcessRaw(theReading);
                                        theReading = BitConverter.ToSingle(msg, 4);
                                        SensorRemote.ProcessRaw(theReading);
                                        theReading = BitConverter.ToSingle(msg, 8);
                                        TemperatureSensor.ProcessTemperature(theReading);                                                                              
                                        bError = false;
                                        ConnectionStatus = eConnectionStatus.eCONNECTED;
                                    }
                                } else if (SerialMode != eSerialMode.eCLOSED) {
                                    portOpenRetry = 3;
                                    SerialMode = eSerialMode.eSETUP;
                                    bError = true;
                                }
                                // User requests are taken only here, so a caller waits at most one
                                // pressure-and-raw cycle before its request goes out.
                                if (RequestStatus == eRequestStatus.eNEW_REQUEST) {
                                    RequestMState = eRequestMState.eUSER_REQUEST;
                                } else {
                                    RequestMState = eRequestMState.eFLOW;
                                }
                            }
                        }
                        break;
                    case eRequestMState.eUSER_REQUEST: {        //Envia solicitações requisitdas pelo usuário
                            // Sends the caller's opcode and payload and marks the request as in
                            // flight, so the caller's wait loop keeps waiting.
                            TexNET.sendRequest(NewRequest.Opcode , NewRequest.Msg);
                            RequestStatus = eRequestStatus.eWAITTING;
                            RequestMState = eRequestMState.eUSER_ANSWER;
                        }
                        break;
                    case eRequestMState.eUSER_ANSWER: {         //Recupera e verifica resposta de requisição do usuário
                            byte opcode;
                            byte[] msg;
                            int length;
                            if (!TexNET.isWaitingAnswer()) {
                                if (TexNET.getAnswer(out opcode, out msg, out length)) {
                                    // Success needs only an opcode match; the length of the answer
                                    // is checked by each caller, if at all.
                                    if (opcode == NewRequest.Opcode) {
                                        NewRequest.Opcode = opcode;
                                        NewRequest.Msg = msg;
                                        // The answer replaces the request payload. The length is
                                        // kept as a byte, so an answer longer than 255 bytes would
                                        // show a wrapped Length, although Msg keeps all of it.
                                        NewRequest.Length = (byte)length;
                                        RequestStatus = eRequestStatus.eSUCCESS;
                                        bError = false;
                                        ConnectionStatus = eConnectionStatus.eCONNECTED;
                                    } else {
                                        // A wrong opcode or a missing answer fails the request and
                                        // also restarts port selection, since the protocol is then
                                        // out of step with the device.
                                        RequestStatus = eRequestStatus.eFAIL;
                                        if (SerialMode != eSerialMode.eCLOSED) {
                                            portOpenRetry = 3;
                                            SerialMode = eSerialMode.eSETUP;
                                            bError = true;
                                        }
                                    }
                                } else {
                                    RequestStatus = eRequestStatus.eFAIL;
                                    if (SerialMode != eSerialMode.eCLOSED) {
                                        portOpenRetry = 3;
                                        SerialMode = eSerialMode.eSETUP;
                                        bError = true;
                                    }
                                }
                                RequestMState = eRequestMState.eFLOW;
                            }
                        }
                        break;
                }
            }

        }

        /// <summary>
        /// Raised each time the model step completes, so it fires again after every automatic
        /// reconnect and not only after the first Connect.
        /// </summary>
        public event REPiTEXNetEvent OnConnect;

        #region Funções de usuário
        
        /// <summary>
        /// Reads both curves into the stored sensor properties. The &amp;&amp; stops early, so the
        /// remote sensor is not queried if the local read fails.
        /// </summary>
        public bool getInterpolation() {
            return getInterpolation(cREPiTEXNetConstants.LocalSensorID) && getInterpolation(cREPiTEXNetConstants.RemoteSensorID);
        }

        public bool getInterpolation(UInt32 SensorID) {
            cREPiTEXNetSensorProperties theProp = null;
            if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                theProp = LocalSensorProperties;
            }
            if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                theProp = RemoteSensorProperties;
            }
            // Only a recognised sensor ID gets here; any other ID returns false without any
            // traffic. The received parts are then copied into that sensor's QInterpolationParts.
            if ((theProp != null) && (getInterpolation(out SafeBindingList<cQuadraticPart> QuadraticParts,SensorID))) {
                QuadraticParts.CopyTo(theProp.QInterpolationParts);
                return true;
            }
            return false;
        }

        public bool getInterpolation(out SafeBindingList<cQuadraticPart> QuadraticParts, UInt32 SensorID) {
            if (versionCompare(Version, "1.0.0.8") > 0)
                return getInterpolationV2(out QuadraticParts, SensorID);
            else
                return getInterpolationV1(out QuadraticParts, SensorID);
        }

        /// <summary>
        /// Reads all segments of one sensor in a single request: the payload is the sensor ID and
        /// the number 10, and the answer's second byte gives the segment count.
        /// </summary>
        public bool getInterpolationV1(out SafeBindingList<cQuadraticPart> QuadraticParts, UInt32 SensorID) {
            cREPiTEXNetSensorProperties theProp = null;
            if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                theProp = LocalSensorProperties;
            }
            if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                theProp = RemoteSensorProperties;
            }
            if ((theProp != null) && (bActive)) {
                // This wait and the one after submitting the request have no timeout. They end
                // only when the task marks the request done, which it does at once outside the
                // binary session.
                while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                    System.Threading.Thread.Sleep(10);
                }
                SafeBindingList<cQuadraticPart> _qp = new SafeBindingList<cQuadraticPart>();

                NewRequest                  = new cTexNET.cMessage();
                NewRequest.Msg              = new byte[2];
                NewRequest.Msg[0]           = (byte)SensorID;
                NewRequest.Msg[1]           = (byte)10;
                NewRequest.Opcode           = cREPiTEXNetOpcodes.OPC_GET_INTERPOLATION_QUADRATIC;
                NewRequest.Length           = (byte)NewRequest.Msg.Length;
                RequestStatus               = eRequestStatus.eNEW_REQUEST;
                while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    // The count is capped at 10 because the payload sent above asked for that
                    // many.
                    int qty = NewRequest.Msg[1];
                    if(qty > 10)
                        qty = 10;
                    // Example: a count of 3 needs at least 3 × 16 + 2 = 50 bytes. A shorter answer
                    // still returns true but with an empty list.
                    if (NewRequest.Msg.Length >= (Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) * qty + 2)) {
                        tInterpolQuadraticCurve _qtcp;
                        for (int j = 0; j < qty; j++) {
                            // Segment j starts at byte j × 16 + 2, right after the sensor ID and
                            // count bytes, matching the 16-byte struct size.
                            _qtcp = cSerializer.Deserialize<tInterpolQuadraticCurve>(NewRequest.Msg, j * 16 + 2);
                            _qp.Add(new cQuadraticPart((double)_qtcp.coefA, (double)_qtcp.coefB, (double)_qtcp.coefC, (double)_qtcp.begin));
                        }
                    }
                    QuadraticParts = _qp;
                    return true;
                }
            }
            QuadraticParts = null;
            return false;
        }

        /// <summary>
        /// Reads one segment per request for indexes 0 to 9, so the result always comes from
        /// exactly ten exchanges. A failure at any index discards what was read so far and returns
        /// false.
        /// </summary>
        public bool getInterpolationV2(out SafeBindingList<cQuadraticPart> QuadraticParts, UInt32 SensorID) {
            cREPiTEXNetSensorProperties theProp = null;
            if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                theProp = LocalSensorProperties;
            }
            if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                theProp = RemoteSensorProperties;
            }
            if ((theProp != null) && (bActive)) {
                while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                    System.Threading.Thread.Sleep(10);
                }
                SafeBindingList<cQuadraticPart> _qp = new SafeBindingList<cQuadraticPart>();

                for (uint i = 0; i < 10; i++) {
                    NewRequest          = new cTexNET.cMessage();
                    NewRequest.Msg      = new byte[2];
                    NewRequest.Msg[0]   = (byte)SensorID;
                    NewRequest.Msg[1]   = (byte)i;
                    NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_GET_INTERPOLATION_QUADRATIC_SINGLE;
                    NewRequest.Length   = (byte)NewRequest.Msg.Length;
                    RequestStatus       = eRequestStatus.eNEW_REQUEST;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (RequestStatus != eRequestStatus.eSUCCESS) {
                        QuadraticParts = null;
                        return false;
                    }
                    // A success answer shorter than one segment plus the 2-byte header is skipped
                    // without error, so the list can hold fewer than ten parts.
                    if (NewRequest.Msg.Length >= (Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) + 2)) {
                        tInterpolQuadraticCurve _qtcp = cSerializer.Deserialize<tInterpolQuadraticCurve>(NewRequest.Msg, 2);
                        _qp.Add(new cQuadraticPart((double)_qtcp.coefA, (double)_qtcp.coefB, (double)_qtcp.coefC, (double)_qtcp.begin));
                    }
                }
                QuadraticParts = _qp;
                return true;
            }
            QuadraticParts = null;
            return false;
        }

        /// <summary>
        /// Writes both stored curves. The local write comes first, and the remote one is not
        /// attempted if it fails.
        /// </summary>
        public bool setInterpolation() {
            return setInterpolation(cREPiTEXNetConstants.LocalSensorID) && setInterpolation(cREPiTEXNetConstants.RemoteSensorID);
        }

        public bool setInterpolation(UInt32 SensorID) {
            cREPiTEXNetSensorProperties theProp = null;
            if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                theProp = LocalSensorProperties;
            }
            if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                theProp = RemoteSensorProperties;
            }
            if(theProp != null) {
                return setInterpolation(theProp.QInterpolationParts, SensorID);
            }
            return false;
        }

        /// <summary>
        /// Compares two four-part dotted versions field by field as integers. It returns 1, -1 or
        /// 0, or -2 when either string does not have exactly four parts; a field that does not
        /// parse counts as 0.
        /// </summary>
        private int versionCompare(string versionA, string versionB) {
            string[] A = versionA.Split('.');
            string[] B = versionB.Split('.');
            if(A.Count()==4 && B.Count() == 4) {
                int[] valA = new int[4];
                int[] valB = new int[4];
                int temp;
                for (int i=0;i<4;i++) {
                    if(int.TryParse(A[i],out temp)) {
                        valA[i] = temp;
                    }
                    if (int.TryParse(B[i], out temp)) {
                        valB[i] = temp;
                    }
                    if (valA[i] > valB[i])
                        return 1;
                    if (valA[i] < valB[i])
                        return -1;
                }
                return 0;
            } else {
                return -2;
            }
        }
        /// <summary>
        /// Same version switch as the reading side, so writes and reads of the curve always use
        /// matching formats for a given firmware.
        /// </summary>
        public bool setInterpolation(SafeBindingList<cQuadraticPart> QuadraticParts, UInt32 SensorID) {
            if (versionCompare(Version, "1.0.0.8") > 0)
                return setInterpolationV2(QuadraticParts, SensorID);
            else
                return setInterpolationV1(QuadraticParts, SensorID);
        }

        /// <summary>
        /// Sends up to ten segments in one request: a sensor ID byte and a count byte, then 16
        /// bytes per segment. The device is unlocked first, and the setLocked result is not
        /// checked.
        /// </summary>
        public bool setInterpolationV1(SafeBindingList<cQuadraticPart> QuadraticParts, UInt32 SensorID) {
            if (bActive) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    setLocked(false);
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    int qtd = QuadraticParts.Count();
                    if (qtd > 10)
                        qtd = 10;
                    int j = 0;
                    // Example: four parts give 4 × 16 + 2 = 66 bytes. The ten-part cap keeps the
                    // size at most 162, so it fits the byte-sized Length.
                    int size = Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) * qtd + 2;
                    NewRequest          = new cTexNET.cMessage();
                    NewRequest.Msg      = new byte[size];
                    NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SET_INTERPOLATION_QUADRATIC;
                    NewRequest.Length   = (byte)size;
                    int i = 0;
                    NewRequest.Msg[i] = (byte)SensorID;
                    i++;
                    NewRequest.Msg[i] = (byte)qtd;
                    i++;
                    tInterpolQuadraticCurve _qtqp;
                    for (j = 0; j < qtd; j++) {                    
                        _qtqp.coefA         = (float)QuadraticParts[j].A;
                        _qtqp.coefB         = (float)QuadraticParts[j].B;
                        _qtqp.coefC         = (float)QuadraticParts[j].C;
                        _qtqp.begin         = (int)QuadraticParts[j].Begin;
                        // The coefficients are narrowed to float and Begin is truncated to int
                        // (12.7 becomes 12), so a curve read back can differ slightly from the one
                        // sent.
                        Array.Copy(cSerializer.Serialize(_qtqp), 0, NewRequest.Msg, Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) * j + 2, Marshal.SizeOf(typeof(tInterpolQuadraticCurve)));
                    }
                    
                    RequestStatus       = eRequestStatus.eNEW_REQUEST;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (RequestStatus == eRequestStatus.eSUCCESS) {
                        // The stored properties are updated only after the device confirms the
                        // write.
                        QuadraticParts.CopyTo(theProp.QInterpolationParts);
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Sends each segment as its own request, tagged with its index. The first failure stops
        /// the loop and returns false, leaving the stored properties unchanged even though earlier
        /// segments were already written.
        /// </summary>
        public bool setInterpolationV2(SafeBindingList<cQuadraticPart> QuadraticParts, UInt32 SensorID) {
            if (bActive) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    setLocked(false);
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    int qtd = QuadraticParts.Count();
                    if (qtd > 10)
                        qtd = 10;
                    for (int j = 0; j < qtd; j++) {
                        int size = Marshal.SizeOf(typeof(tInterpolQuadraticCurve)) + 2;
                        NewRequest          = new cTexNET.cMessage();
                        NewRequest.Msg      = new byte[size];
                        NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SET_INTERPOLATION_QUADRATIC_SINGLE;
                        NewRequest.Length   = (byte)size;
                        int i = 0;
                        NewRequest.Msg[i] = (byte)SensorID;
                        i++;
                        // The index byte tells the device which slot to overwrite. Slots beyond
                        // the list length are not sent, so segments already stored there stay on
                        // the device.
                        NewRequest.Msg[i] = (byte)j;
                        i++;
                        tInterpolQuadraticCurve _qtqp;
                        _qtqp.coefA         = (float)QuadraticParts[j].A;
                        _qtqp.coefB         = (float)QuadraticParts[j].B;
                        _qtqp.coefC         = (float)QuadraticParts[j].C;
                        _qtqp.begin         = (int)QuadraticParts[j].Begin;
                        Array.Copy(cSerializer.Serialize(_qtqp), 0, NewRequest.Msg, 2, Marshal.SizeOf(typeof(tInterpolQuadraticCurve)));

                        RequestStatus       = eRequestStatus.eNEW_REQUEST;
                        while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                            System.Threading.Thread.Sleep(10);
                        }
                        if (RequestStatus != eRequestStatus.eSUCCESS) {
                            return false;
                        }
                    }
                    QuadraticParts.CopyTo(theProp.QInterpolationParts);
                    return true;             
                }
                return false;
            }
            return false;
        }

        public bool SetCurveConfig() {
            return SetCurveConfig(cREPiTEXNetConstants.LocalSensorID) && SetCurveConfig(cREPiTEXNetConstants.RemoteSensorID);
        }

        public bool SetCurveConfig(UInt32 SensorID) {
            cREPiTEXNetSensorProperties theProp = null;
            if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                theProp = LocalSensorProperties;
            }
            if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                theProp = RemoteSensorProperties;
            }
            if (theProp != null) {
                // The segment count sent with the curve settings is taken from the current
                // interpolation list before the send.
                theProp.InterpolationParts = (byte)theProp.QInterpolationParts.Count;
                return SetCurveConfig((float)theProp.PositiveRange, (float)theProp.NegativeRange, (float)theProp.TemperatureCoef, (float)theProp.Temperature, (float)theProp.Zero, theProp.ZeroRaw, (float)theProp.PositiveFactor, (float)theProp.NegativeFactor, theProp.Flags, theProp.InterpolationParts, SensorID);
            }
            return false;
        }

        /// <summary>
        /// The values are copied into the stored sensor properties before the request is made, so
        /// they stay there even if the device refuses them. The payload is 38 bytes: a sensor ID
        /// byte, nine 4-byte fields and a one-byte segment count.
        /// </summary>
        public bool SetCurveConfig(float positiveRange, float negativeRange, float temperatureCoef, float temperature, float zeroPressure, int zeroRaw, float positiveFactor, float negativeFactor, uint flags, byte nInterpolationParts, UInt32 SensorID) {
            if (bActive) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    setLocked(false);
                    theProp.PositiveRange       = positiveRange;
                    theProp.NegativeRange       = negativeRange;
                    theProp.TemperatureCoef     = temperatureCoef;
                    theProp.Temperature         = temperature;
                    theProp.Zero                = zeroPressure;
                    theProp.ZeroRaw             = zeroRaw;
                    theProp.PositiveFactor      = positiveFactor;
                    theProp.NegativeFactor      = negativeFactor;
                    theProp.Flags               = flags;
                    theProp.InterpolationParts  = nInterpolationParts;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    NewRequest          = new cTexNET.cMessage();
                    // 1 + 9 × 4 + 1 = 38 bytes, in the same order as the parameters.
                    NewRequest.Msg      = new byte[38];
                    int i = 0;
                    NewRequest.Msg[i]   = (byte)SensorID;
                    i++;
                    Buffer.BlockCopy(BitConverter.GetBytes(positiveRange),      0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(negativeRange),      0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(temperatureCoef),    0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(temperature),        0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(zeroPressure),       0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(zeroRaw),            0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(positiveFactor),     0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(negativeFactor),     0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(flags),              0, NewRequest.Msg, i, 4);
                    i += 4;
                    // Only the first byte of the two-byte value is copied; with BitConverter's
                    // little-endian byte order on a PC, that is the low byte, which holds the
                    // whole count.
                    Buffer.BlockCopy(BitConverter.GetBytes((short)nInterpolationParts),   0, NewRequest.Msg, i, 1);
                    i += 1;
                    NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SET_CURVE_INFO;
                    NewRequest.Length   = (byte)NewRequest.Msg.Length;
                    
                    RequestStatus       = eRequestStatus.eNEW_REQUEST;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (RequestStatus == eRequestStatus.eSUCCESS) {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Reads both sensors' curve settings into their stored properties, local first; the remote
        /// one is skipped if the local read fails.
        /// </summary>
        public bool getCurveConfig() {
            return getCurveConfig(cREPiTEXNetConstants.LocalSensorID) && getCurveConfig(cREPiTEXNetConstants.RemoteSensorID);
        }
        /// <summary>
        /// On success the stored properties of a recognised sensor are overwritten with the device
        /// values; an unknown ID never reaches here because the lower overload returns false.
        /// </summary>
        public bool getCurveConfig(UInt32 SensorID) {
            float positiveRange, negativeRange, temperatureCoef, temperature, zeroPressure, positiveFactor, negativeFactor;
            int zeroRaw;
            UInt32 flags;
            byte nInterpolationParts;
            if ( getCurveConfig(out positiveRange, out negativeRange, out temperatureCoef, out temperature, out zeroPressure, out zeroRaw, out positiveFactor, out negativeFactor, out flags, out nInterpolationParts, SensorID) ) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    theProp.PositiveRange       = positiveRange;
                    theProp.NegativeRange       = negativeRange;
                    theProp.TemperatureCoef     = temperatureCoef;
                    theProp.Temperature         = temperature;
                    theProp.Zero                = zeroPressure;
                    theProp.ZeroRaw             = zeroRaw;
                    theProp.PositiveFactor      = positiveFactor;
                    theProp.NegativeFactor      = negativeFactor;
                    theProp.Flags               = flags;
                    theProp.InterpolationParts  = nInterpolationParts;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for one sensor's curve settings with a one-byte payload holding the sensor ID.
        /// Every output is set to zero on any failure, so callers can tell a failed read only by
        /// the return value.
        /// </summary>
        public bool getCurveConfig(out float positiveRange, out float negativeRange, out float temperatureCoef, out float temperature, out float zeroPressure, out int zeroRaw, out float positiveFactor, out float negativeFactor, out uint flags, out byte nInterpolationParts, UInt32 SensorID) {
            if (bActive) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    NewRequest          = new cTexNET.cMessage();
                    NewRequest.Msg      = new byte[1] { (byte)SensorID };
                    NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_GET_CURVE_INFO;
                    NewRequest.Length   = (byte)NewRequest.Msg.Length;

                    
                    RequestStatus = eRequestStatus.eNEW_REQUEST;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (RequestStatus != eRequestStatus.eSUCCESS) {
                        positiveRange = 0;
                        negativeRange = 0;
                        temperatureCoef = 0;
                        temperature = 0;
                        zeroPressure = 0;
                        zeroRaw = 0;
                        positiveFactor = 0;
                        negativeFactor = 0;
                        flags = 0;
                        nInterpolationParts = 0;
                        return false;
                    }
                    // Decoding starts at byte 1, skipping one leading byte, and reads the same
                    // field order that SetCurveConfig writes, so the answer must be at least 38
                    // bytes long.
                    int i = 1;
                    positiveRange       = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    negativeRange       = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    temperatureCoef     = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    temperature         = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    zeroPressure        = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    zeroRaw             = BitConverter.ToInt32(NewRequest.Msg, i);
                    i += 4;
                    positiveFactor      = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    negativeFactor      = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    flags               = BitConverter.ToUInt32(NewRequest.Msg, i);
                    i += 4;
                    nInterpolationParts = NewRequest.Msg[i];
                    i += 1;
                    return true;
                }
            }
            positiveRange = 0;
            negativeRange = 0;
            temperatureCoef = 0;
            temperature = 0;
            zeroPressure = 0;
            zeroRaw = 0;
            positiveFactor = 0;
            negativeFactor = 0;
            flags = 0;
            nInterpolationParts = 0;
            return false;
        }

        /// <summary>
        /// Writes the stored thermal compensation of both sensors, local first; the remote one is
        /// skipped if the local write fails.
        /// </summary>
        public bool setThermalCompensation() {
            return setThermalCompensation(cREPiTEXNetConstants.LocalSensorID) && setThermalCompensation(cREPiTEXNetConstants.RemoteSensorID);
        }

        public bool setThermalCompensation(UInt32 SensorID) {
            cREPiTEXNetSensorProperties theProp = null;
            if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                theProp = LocalSensorProperties;
            }
            if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                theProp = RemoteSensorProperties;
            }
            if (theProp != null) {
                theProp.InterpolationParts = (byte)theProp.QInterpolationParts.Count;
                return setThermalCompensation((float)theProp.ThermalCompensationProperties.TCold, (float)theProp.ThermalCompensationProperties.coefA, (float)theProp.ThermalCompensationProperties.coefB, SensorID);
            }
            return false;
        }

        /// <summary>
        /// Stores the three coefficients in the sensor properties before sending, then sends 13
        /// bytes: the sensor ID and three 4-byte floats (TCold, A, B). The device is unlocked
        /// first.
        /// </summary>
        public bool setThermalCompensation(float thTCold, float thCoefA, float thCoefB, UInt32 SensorID) {
            if (bActive) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    setLocked(false);
                    theProp.ThermalCompensationProperties.TCold     = thTCold;
                    theProp.ThermalCompensationProperties.coefA     = thCoefA;
                    theProp.ThermalCompensationProperties.coefB     = thCoefB;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    NewRequest          = new cTexNET.cMessage();
                    NewRequest.Msg      = new byte[13];
                    int i = 0;
                    NewRequest.Msg[i]   = (byte)SensorID;
                    i++;
                    Buffer.BlockCopy(BitConverter.GetBytes(thTCold),        0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(thCoefA),        0, NewRequest.Msg, i, 4);
                    i += 4;
                    Buffer.BlockCopy(BitConverter.GetBytes(thCoefB),        0, NewRequest.Msg, i, 4);
                    i += 4;
                    NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SET_THCOMP;
                    NewRequest.Length   = (byte)NewRequest.Msg.Length;
                    
                    RequestStatus       = eRequestStatus.eNEW_REQUEST;
                    while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (RequestStatus == eRequestStatus.eSUCCESS) {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        public bool getThermalCompensation() {
            return getThermalCompensation(cREPiTEXNetConstants.LocalSensorID) && getThermalCompensation(cREPiTEXNetConstants.RemoteSensorID);
        }

        public bool getThermalCompensation(UInt32 SensorID) {
            float thTCold, thCoefA, thCoefB;
            if (getThermalCompensation(out thTCold,out thCoefA,out thCoefB, SensorID)) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID == cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID == cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp != null) {
                    theProp.ThermalCompensationProperties.TCold = thTCold;
                    theProp.ThermalCompensationProperties.coefA = thCoefA;
                    theProp.ThermalCompensationProperties.coefB = thCoefB;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks for one sensor's thermal compensation with the sensor ID as the only payload byte;
        /// all outputs are zero unless the device answers successfully.
        /// </summary>
        public bool getThermalCompensation(out float thTCold, out float thCoefA, out float thCoefB, UInt32 SensorID) {
            if (bActive) {
                cREPiTEXNetSensorProperties theProp = null;
                if (SensorID==cREPiTEXNetConstants.LocalSensorID) {
                    theProp = LocalSensorProperties;
                }
                if (SensorID==cREPiTEXNetConstants.RemoteSensorID) {
                    theProp = RemoteSensorProperties;
                }
                if (theProp!=null) {
                    while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                        System.Threading.Thread.Sleep(10);
                    }
                    NewRequest          = new cTexNET.cMessage();
                    NewRequest.Msg      = new byte[1] { (byte)SensorID };
                    NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_GET_THCOMP;
                    NewRequest.Length = (byte)NewRequest.Msg.Length;

                    
                    RequestStatus = eRequestStatus.eNEW_REQUEST;
                    while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                        System.Threading.Thread.Sleep(10);
                    }
                    if (RequestStatus != eRequestStatus.eSUCCESS) {
                        thTCold = 0;
                        thCoefA = 0;
                        thCoefB = 0;
                        return false;
                    }
                    // As in the curve read, the three floats start after the first byte of the
                    // answer, so at least 13 bytes are expected.
                    int i = 1;
                    thTCold = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    thCoefA = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    thCoefB = BitConverter.ToSingle(NewRequest.Msg, i);
                    i += 4;
                    return true;
                }
                else {
                    thTCold = 0;
                    thCoefA = 0;
                    thCoefB = 0;
                    return false;
                }
            }
            thTCold = 0;
            thCoefA = 0;
            thCoefB = 0;
            return false;
        }
 

        /// <summary>
        /// Writes the model as a fixed 20-byte field. On success it updates Model and both sensors'
        /// ranges from the parsed model, mirroring the model step of the handshake.
        /// </summary>
        public bool setModel(String model) {
            if (bActive) {
                setLocked(false);
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[20];
                // NULs are removed first so that embedded terminators cannot end the string early
                // on the device side. Anything over 20 bytes is cut off, and shorter text leaves
                // the rest of the field zero.
                model = model.Replace("\0", string.Empty);
                byte[] bufferModel = Encoding.Default.GetBytes(model);
                // The cap uses the encoded byte count, not the character count, since
                // Encoding.Default can use more than one byte per character.
                int modelLenght = bufferModel.LongLength >= 20 ? 20 : bufferModel.Count();
                Buffer.BlockCopy(bufferModel, 0, NewRequest.Msg, 0, modelLenght);
                NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_SET_MODEL;
                NewRequest.Length = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    Model = model.Replace("\0", string.Empty);
                    cREPiTEXNetModel theREPiTEXNetModel = new cREPiTEXNetModel();
                    theREPiTEXNetModel.setModel(model);
                    Sensor.SetRange((float)theREPiTEXNetModel.getRange());
                    SensorRemote.SetRange((float)theREPiTEXNetModel.getRange());
                    return true;
                }
            }
            return false;
        }

        public bool setSerialNumber() {
            return setSerialNumber(SerialNumber);
        }

        /// <summary>
        /// Sends the serial number in a 20-byte zeroed buffer. Only the first 11 bytes are filled,
        /// the same width the handshake reads back, and the device is unlocked first.
        /// </summary>
        public bool setSerialNumber(string serialNumber) {
            if (bActive) {
                setLocked(false);
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[20];
                byte[] bufferSerialNumber = Encoding.Default.GetBytes(serialNumber);
                // Example: "AB123" fills 5 bytes and leaves 15 zeros; a 14-byte string is cut to
                // its first 11 bytes.
                int serialNumberLenght = bufferSerialNumber.Count() >= 11 ? 11 : bufferSerialNumber.Count();
                Buffer.BlockCopy(bufferSerialNumber, 0, NewRequest.Msg, 0, serialNumberLenght);
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SET_SERIAL_NUMBER;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    this.SerialNumber = serialNumber;
                    return true;
                }
            }
            return false;
        }

        public bool getSerialNumber() {
            String SerialNumber;
            return getSerialNumber(out SerialNumber);
        }

        /// <summary>
        /// Reads the serial number through the user request path, sending a one-byte zero payload,
        /// and stores it in SerialNumber on success.
        /// </summary>
        public bool getSerialNumber(out String SerialNumber) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_GET_SERIAL_NUMBER;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    SerialNumber = "";
                    return false;
                }
                // Takes the first 11 bytes as ASCII without removing NULs, so a short number keeps
                // its zero padding in the returned string.
                SerialNumber = Encoding.ASCII.GetString(NewRequest.Msg, 0, 11);
                this.SerialNumber = SerialNumber;
                return true;
            }
            SerialNumber = "";
            return false;
        }

        public bool setConfiguration() {
            return setConfiguration(Protocol, TemperatureOffset, SensorsConfiguration);
        }
        /// <summary>
        /// Writes three settings in 6 bytes. Protocol and sensor configuration are cut to one byte
        /// each at offsets 0 and 5, and the temperature offset takes bytes 1 to 4 in
        /// ObmetiaBitConverter's encoding. The stored properties change only on success.
        /// </summary>
        public bool setConfiguration(int protocol, float temperatureOffset, int sensorsConfiguration) {
            if (bActive) {
                setLocked(false);
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[6];
                NewRequest.Msg[0] = (byte)protocol;
                Buffer.BlockCopy(ObmetiaBitConverter.GetBytes(temperatureOffset), 0, NewRequest.Msg, 1, 4);
                NewRequest.Msg[5] = (byte)sensorsConfiguration;
                NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_SET_CONFIGURATION;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    Protocol = protocol;
                    TemperatureOffset = temperatureOffset;
                    SensorsConfiguration = sensorsConfiguration;
                    return true;
                }
            }
            return false;
        }

        public bool getConfiguration() {
            int protocol;
            float temperatureOffset;
            int sensorsConfiguration;
            return getConfiguration(out protocol, out temperatureOffset, out sensorsConfiguration);
        }

        /// <summary>
        /// Reads the three settings back and updates the stored properties on success; the request
        /// payload is five zero bytes.
        /// </summary>
        public bool getConfiguration(out int protocol, out float temperatureOffset, out int sensorsConfiguration) {
            if (bActive) {
                while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[5];
                NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_GET_CONFIGURATION;
                NewRequest.Length = (byte)NewRequest.Msg.Length;

                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while (RequestStatus == eRequestStatus.eNEW_REQUEST || RequestStatus == eRequestStatus.eWAITTING) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    protocol = 0;
                    temperatureOffset = 0;
                    sensorsConfiguration = 0;
                    return false;
                }
                protocol = NewRequest.Msg[0];
                ObmetiaBitConverter.FromBytes(NewRequest.Msg, 1, out temperatureOffset);
                // The sensor configuration byte is read only when the answer has a sixth byte; a
                // five-byte answer yields 0 for that value.
                if (NewRequest.Msg.Length >= 6) {
                    sensorsConfiguration = NewRequest.Msg[5];
                } else {
                    sensorsConfiguration = 0;
                }
                TemperatureOffset = temperatureOffset;
                Protocol = protocol;
                SensorsConfiguration = sensorsConfiguration;
                return true;
            }
            temperatureOffset = 0;
            protocol = 0;
            sensorsConfiguration = 0;
            return false;
        }

        public bool setModel() {
            return setModel(Model);
        }

        public bool getModel() {
            String Model;
            return getModel(out Model);
        }

        /// <summary>
        /// Reads the model through the user request path, which also reapplies the range to both
        /// pressure sensors as the handshake does.
        /// </summary>
        public bool getModel(out String model) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_GET_MODEL;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    model = "";
                    return false;
                }
                // Takes the same 20-byte width that setModel writes and removes NUL padding, so
                // the string compares equal to the one that was set.
                model = Encoding.ASCII.GetString(NewRequest.Msg, 0, 20).Replace("\0", string.Empty);
                Model = model;
                cREPiTEXNetModel theREPiTEXNetModel = new cREPiTEXNetModel();
                theREPiTEXNetModel.setModel(model);
                Sensor.SetRange((float)theREPiTEXNetModel.getRange());
                SensorRemote.SetRange((float)theREPiTEXNetModel.getRange());
                return true;
            }
            model = "";
            return false;
        }

        public bool getVersion() {
            String version;
            return getVersion(out version);
        }

        /// <summary>
        /// Reads the version again on demand. Updating Version here also changes which
        /// interpolation format later calls use.
        /// </summary>
        public bool getVersion(out String version) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_GET_VERSION;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    version = "";
                    return false;
                }
                version = Encoding.ASCII.GetString(NewRequest.Msg, 0, 10).Replace("\0", string.Empty);
                Version = version;
                return true;
            }
            version = "";
            return false;
        }

        /// <summary>
        /// Reads two 4-byte values from the start of the answer. It returns true whenever the link
        /// is active, even if the request failed, in which case both outputs are zero.
        /// </summary>
        public bool getStatus(out uint FwChks, out uint FwCalcChks) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_STATUS;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    FwChks = 0;
                    FwCalcChks = 0;
                } else {
                    FwChks = BitConverter.ToUInt32(NewRequest.Msg, 0);
                    FwCalcChks = BitConverter.ToUInt32(NewRequest.Msg, 4);
                }
                return true;
            }
            FwChks = 0;
            FwCalcChks = 0;
            return false;
        }

        public bool getSetpoint() {
            Single Setpoint;
            return getSetpoint(out Setpoint);
        }

        /// <summary>
        /// Reads the setpoint as a single float at offset 0 of the answer and stores it in the
        /// Setpoint property on success.
        /// </summary>
        public bool getSetpoint(out Single Setpoint) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_GET_SETPOINT;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    Setpoint = 0;
                    return false;
                }
                Setpoint = BitConverter.ToSingle(NewRequest.Msg, 0);
                this.Setpoint = Setpoint;
                return true;
            }
            Setpoint = 0;
            return false;
        }

        public bool setSetpoint() {
            return setSetpoint(Setpoint);
        }

        /// <summary>
        /// Sends the setpoint as four float bytes. Unlike the configuration writers, it does not
        /// unlock the device first.
        /// </summary>
        public bool setSetpoint(Single Setpoint) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[4];
                Buffer.BlockCopy(BitConverter.GetBytes(Setpoint), 0, NewRequest.Msg, 0, 4);
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SET_SETPOINT;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    this.Setpoint = Setpoint;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Run, pause and stop each send a single zero byte with their own opcode and report only
        /// whether the device answered with the same opcode.
        /// </summary>
        public bool regulatorRun() {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_RUN;
                NewRequest.Length = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    return true;
                }
            }
            return false;
        }

        public bool regulatorPause() {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_PAUSE;
                NewRequest.Length = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    return true;
                }
            }
            return false;
        }

        public bool regulatorStop() {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_STOP;
                NewRequest.Length = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The zero command differs from the other regulator commands only in sending the value 1
        /// as its payload byte.
        /// </summary>
        public bool regulatorZero() {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[1];
                NewRequest.Msg[0] = (byte)1;
                NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_ZERO;
                NewRequest.Length = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlocks the device, then sends the save opcode, repeating it as the only payload byte.
        /// </summary>
        public bool Save() {
            if (bActive) {
                setLocked(false);
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1];
                NewRequest.Msg[0]   = cREPiTEXNetOpcodes.OPC_SAVE;
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_SAVE;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a fixed ASCII payload whose length matches the branch taken, 8 bytes to lock and
        /// 10 to unlock. It goes through the same queue as every other request, and the
        /// configuration writers here call it with false before their own request.
        /// </summary>
        public bool setLocked(bool Locked) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                byte[] _pwd;
                int    _pwdSize;
                // The sizes hold because every character of these payloads takes one byte in
                // Encoding.Default; a longer encoding would be cut by the BlockCopy below.
                if (Locked) {
                    _pwd = Encoding.Default.GetBytes("REPILOCK");
                    _pwdSize = 8;
                } else {
                    _pwd = Encoding.Default.GetBytes("REPIUNLOCK");
                    _pwdSize = 10;
                }
                NewRequest.Msg = new byte[_pwdSize];
                Buffer.BlockCopy(_pwd, 0, NewRequest.Msg, 0, _pwdSize);
                if (Locked) {
                    NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_LOCK;
                } else {
                    NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_UNLOCK;
                }
                NewRequest.Length = (byte)_pwdSize;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus == eRequestStatus.eSUCCESS) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the feed/bleed settings kept by this instance, using the overload below.
        /// </summary>
        public bool SetFeedBleedConfig() {
            if (SetFeedBleedConfig(_FeedBleedConfig))
                return true;
            else 
                return false;
        }

        /// <summary>
        /// Takes the payload from the settings object's own getBytes, so its layout is defined
        /// there. The length is kept as a byte, which assumes that payload stays under 256 bytes.
        /// </summary>
        public bool SetFeedBleedConfig(cREPiTEXNetFeedBleed FeedBleedConfig) {
            if (!bActive)
                return false;
            setLocked(false);
            while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                System.Threading.Thread.Sleep(10);
            }
            NewRequest              = new cTexNET.cMessage();
            NewRequest.Msg          = FeedBleedConfig.getBytes();
            NewRequest.Opcode       = cREPiTEXNetOpcodes.OPC_SET_FEEDBLEED;
            NewRequest.Length       = (byte)NewRequest.Msg.Length;

            RequestStatus = eRequestStatus.eNEW_REQUEST;
            while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                System.Threading.Thread.Sleep(10);
            }
            if (RequestStatus == eRequestStatus.eSUCCESS) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// On success the received settings are copied into the instance's own feed/bleed object,
        /// so existing references to it see the new values.
        /// </summary>
        public bool GetFeedBleedConfig() {
            cREPiTEXNetFeedBleed FeedBleedConfig;
            if (GetFeedBleedConfig(out FeedBleedConfig)) {
                if(FeedBleedConfig!=null)
                    _FeedBleedConfig.copyFrom(FeedBleedConfig);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Asks with a single zero byte and builds a new settings object from the whole answer
        /// through FromBytes; on any failure the output is null.
        /// </summary>
        public bool GetFeedBleedConfig(out cREPiTEXNetFeedBleed FeedBleedConfig) {
            if (bActive) {
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest          = new cTexNET.cMessage();
                NewRequest.Msg      = new byte[1] { 0 };
                NewRequest.Opcode   = cREPiTEXNetOpcodes.OPC_GET_FEEDBLEED;
                NewRequest.Length   = (byte)NewRequest.Msg.Length;
                
                RequestStatus = eRequestStatus.eNEW_REQUEST;
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                if (RequestStatus != eRequestStatus.eSUCCESS) {
                    FeedBleedConfig = null;
                    return false;
                }
                FeedBleedConfig = new cREPiTEXNetFeedBleed();
                FeedBleedConfig.FromBytes(NewRequest.Msg);

                return true;
            }
            FeedBleedConfig = null;
            return false;
        }

        /// <summary>
        /// Gives up this instance's claim in the shared assignment table and clears the identity
        /// strings read during the handshake.
        /// </summary>
        public void Unassign() {
            REPiTEXNetAssignment.RemoveAssignment(this);
            SerialNumber                                        = "";
            Model                                               = "";
            Version                                             = "";
        }
        #endregion


    } //public class cREPiTEXNet
} //namespace DorsaTra
