using System;

namespace DorsaTra {
    public partial class cREPiTEXNet {
        /// <summary>
        /// Regulation settings the auto-tuning procedures set locally; Descriptors.Configuration.
        /// writeAutotuningConfig() sends them to the device.
        /// </summary>
        public class cGeneralParameters {
            public float accelerationRange;
            public int accelerationTime;
            public bool isBinaryFilter;
            public bool usePressureSensor;
            public int velocityType;
        }

        /// <summary>
        /// Device writes grouped by what they carry.
        /// </summary>
        public class cDescriptors {
            public cConfigurationDescriptor Configuration { get; private set; }
            internal cDescriptors(cREPiTEXNet REPi) {
                Configuration = new cConfigurationDescriptor(REPi);
            }
        }

        public class cConfigurationDescriptor {
            readonly cREPiTEXNet REPi;
            internal cConfigurationDescriptor(cREPiTEXNet REPi) {
                this.REPi = REPi;
            }
            /// <summary>
            /// Writes generalParameters and the transition status in one request.
            /// </summary>
            public bool writeAutotuningConfig() {
                return REPi.writeAutotuningConfig();
            }
        }

        public cGeneralParameters generalParameters = new cGeneralParameters();
        int[] TransitionStatus = new int[5];
        cDescriptors _Descriptors;

        public cDescriptors Descriptors {
            get {
                if (_Descriptors == null)
                    _Descriptors = new cDescriptors(this);
                return _Descriptors;
            }
        }

        /// <summary>
        /// Only stores the five values; they reach the device with the next autotuning config write.
        /// </summary>
        public void SetTransitionStatus(int status0, int status1, int status2, int status3, int status4) {
            TransitionStatus = new int[] { status0, status1, status2, status3, status4 };
        }

        /// <summary>
        /// Layout is 4 bytes of acceleration range (float), 4 bytes of acceleration time, 1 byte
        /// each of binary filter, pressure sensor use and velocity type, then the five transition
        /// status values of 4 bytes each: 31 bytes.
        /// </summary>
        bool writeAutotuningConfig() {
            if (bActive) {
                setLocked(false);
                while ((RequestStatus == eRequestStatus.eNEW_REQUEST) || (RequestStatus == eRequestStatus.eWAITTING)) {
                    System.Threading.Thread.Sleep(10);
                }
                NewRequest = new cTexNET.cMessage();
                NewRequest.Msg = new byte[31];
                Buffer.BlockCopy(BitConverter.GetBytes(generalParameters.accelerationRange), 0, NewRequest.Msg, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(generalParameters.accelerationTime), 0, NewRequest.Msg, 4, 4);
                NewRequest.Msg[8] = (byte)(generalParameters.isBinaryFilter ? 1 : 0);
                NewRequest.Msg[9] = (byte)(generalParameters.usePressureSensor ? 1 : 0);
                NewRequest.Msg[10] = (byte)generalParameters.velocityType;
                for (int i = 0; i < 5; i++)
                    Buffer.BlockCopy(BitConverter.GetBytes(TransitionStatus[i]), 0, NewRequest.Msg, 11 + 4 * i, 4);
                NewRequest.Opcode = cREPiTEXNetOpcodes.OPC_SET_AUTOTUNING;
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
    }
}
