using System;

namespace DorsaTra {
    /// <summary>
    /// TexNET framing engine shared by cREPiTEXNet and cMTD. It holds one outstanding request at a
    /// time and does no I/O itself: the driver feeds received bytes to messagePoll(), calls
    /// process(), writes what getDataToSend() returns and then calls dataSent().
    ///
    /// Frame, in both directions: STX (0x02), opcode, payload length (0..255), payload, checksum.
    /// The checksum is the low byte of the sum of opcode, length and payload bytes. The answer
    /// carries the opcode of its request. Bytes outside a frame (such as the ASCII "texnet\r\n"
    /// line) are skipped while hunting for STX.
    /// </summary>
    public class cTexNET {
        public const byte STX = 0x02;

        /// <summary>Time an answer may take, from the request, before the wait ends in failure.</summary>
        public int AnswerTimeout = 500;

        public class cMessage {
            public byte Opcode { get; set; }
            public byte[] Msg { get; set; }
            public byte Length { get; set; }
        }

        private enum eRxState {
            eSTART,
            eOPCODE,
            eLENGTH,
            ePAYLOAD,
            eCHECKSUM
        }

        eRxState RxState = eRxState.eSTART;
        byte RxOpcode;
        byte[] RxPayload;
        int RxIndex;
        int RxSum;

        byte[] TxFrame = null;
        bool bWaitingAnswer = false;
        bool bAnswerValid = false;
        int RequestTick;
        cMessage Answer = null;

        /// <summary>
        /// Takes one received byte, or -1 when none arrived. A complete frame received while a
        /// request is waiting ends the wait; a frame with a wrong checksum ends it as failed.
        /// </summary>
        public void messagePoll(int b) {
            if (b < 0)
                return;
            byte c = (byte)b;
            switch (RxState) {
                case eRxState.eSTART:
                    if (c == STX)
                        RxState = eRxState.eOPCODE;
                    break;
                case eRxState.eOPCODE:
                    RxOpcode = c;
                    RxSum = c;
                    RxState = eRxState.eLENGTH;
                    break;
                case eRxState.eLENGTH:
                    RxPayload = new byte[c];
                    RxIndex = 0;
                    RxSum += c;
                    RxState = (c > 0) ? eRxState.ePAYLOAD : eRxState.eCHECKSUM;
                    break;
                case eRxState.ePAYLOAD:
                    RxPayload[RxIndex++] = c;
                    RxSum += c;
                    if (RxIndex >= RxPayload.Length)
                        RxState = eRxState.eCHECKSUM;
                    break;
                case eRxState.eCHECKSUM:
                    RxState = eRxState.eSTART;
                    if (bWaitingAnswer) {
                        bWaitingAnswer = false;
                        bAnswerValid = (c == (byte)RxSum);
                        Answer = new cMessage { Opcode = RxOpcode, Msg = RxPayload, Length = (byte)RxPayload.Length };
                    }
                    break;
            }
        }

        /// <summary>Ends the wait as failed when the answer is overdue.</summary>
        public void process() {
            if (bWaitingAnswer && (unchecked(Environment.TickCount - RequestTick) > AnswerTimeout)) {
                bWaitingAnswer = false;
                bAnswerValid = false;
                TxFrame = null;
                RxState = eRxState.eSTART;
            }
        }

        /// <summary>The frame still to be written, or null.</summary>
        public byte[] getDataToSend() {
            return TxFrame;
        }

        /// <summary>The frame from getDataToSend() was written; the answer time counts from now.</summary>
        public void dataSent() {
            TxFrame = null;
            RequestTick = Environment.TickCount;
        }

        public void sendRequest(byte opcode) {
            sendRequest(opcode, null);
        }

        /// <summary>
        /// Queues a request (msg may be null for none; at most 255 bytes are sent) and starts
        /// waiting for its answer. Any earlier request or answer is dropped.
        /// </summary>
        public void sendRequest(byte opcode, byte[] msg) {
            int length = (msg == null) ? 0 : Math.Min(msg.Length, 255);
            byte[] frame = new byte[length + 4];
            frame[0] = STX;
            frame[1] = opcode;
            frame[2] = (byte)length;
            int sum = opcode + length;
            for (int i = 0; i < length; i++) {
                frame[3 + i] = msg[i];
                sum += msg[i];
            }
            frame[3 + length] = (byte)sum;
            TxFrame = frame;
            RxState = eRxState.eSTART;
            Answer = null;
            bAnswerValid = false;
            bWaitingAnswer = true;
            RequestTick = Environment.TickCount;
        }

        public bool isWaitingAnswer() {
            return bWaitingAnswer;
        }

        /// <summary>
        /// The answer to the last request. False when it was damaged, overdue or already taken.
        /// </summary>
        public bool getAnswer(out byte opcode, out byte[] msg, out int length) {
            if (bWaitingAnswer || !bAnswerValid || (Answer == null)) {
                opcode = 0;
                msg = null;
                length = 0;
                return false;
            }
            opcode = Answer.Opcode;
            msg = Answer.Msg;
            length = Answer.Length;
            bAnswerValid = false;
            return true;
        }
    }
}
