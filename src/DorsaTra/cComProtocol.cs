/*
 * Frames binary messages in a colon-separated format: an address byte, a read/write marker, an
 * opcode, then parameters, ended by NUL and LF. poll feeds received bytes through a state machine.
 * It builds a cAdditelFrame and queues it when the NUL arrives. sendMessage, getMessageToSend and
 * getMessage share the same request lifecycle as cCRLFProtocol, with a 1000 ms timeout. poll must
 * run regularly, even with negative data, for that timeout to apply. Outgoing frames carry 'R' or
 * 'W', while the parser accepts 'F' at that position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DorsaTra
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Diagnostics;

    /// <summary>
    /// parameters is null when a frame has none; read picks the marker written on output.
    /// </summary>
    public class cAdditelFrame
    {
        /// <summary>
        /// A raw byte value, not digits; getMessageToSend sends only its low 8 bits.
        /// </summary>
        public int address;
        public bool read;
        public string opcode;
        public List<string> parameters;
    }

    class cAdditelProtocol
    {
        #region variables

        List<cAdditelFrame> ReceivedMessages;
        List<cAdditelFrame> MessagesToSend;
        /// <summary>
        /// The frame being assembled by poll; it is replaced by a fresh instance once queued, so
        /// queued frames are not changed afterwards.
        /// </summary>
        cAdditelFrame AdtFrame = new cAdditelFrame();

        Stopwatch MessageTimer;

        string rxString;
        string lastStringSent;
        bool bIgnoreEcho;

        bool bError;

        enum eProtocolState
        {
            eWAIT_ADDRESS,
            eWAIT_ADDRESS_SEPARATOR,
            eWAIT_WRITE_OR_READ,
            eWAIT_WRITE_OR_READ_SEPARATOR,
            eWAIT_OPCODE_SEPARATOR,
            eWAIT_PARAMETERS,
            eWAIT_CR
        }

        /// <summary>
        /// On an unexpected byte the parser restarts at WAIT_ADDRESS. The byte itself is dropped,
        /// not reused as an address.
        /// </summary>
        eProtocolState ProtocolState;

        enum eRequestState
        {
            eSTANDBY,
            eREQUEST_TO_SEND,
            eREQUEST_SENT,
            eWAITING_ANSER,
            eNEW_ANSWER
        }

        eRequestState RequestState;
        cAdditelFrame lastMessageSent;
        #endregion

        public cAdditelProtocol()
        {
            this.ReceivedMessages = new List<cAdditelFrame>();
            this.ReceivedMessages.Clear();

            this.MessagesToSend = new List<cAdditelFrame>();
            this.MessagesToSend.Clear();

            rxString = "";
            bIgnoreEcho = true;
            lastStringSent = "";

            RequestState = eRequestState.eSTANDBY;

            MessageTimer = new Stopwatch();
            MessageTimer.Start();

            bError = true;
            ProtocolState = eProtocolState.eWAIT_ADDRESS;
        }

        public bool Error()
        {
            return bError;
        }


        public void poll(int data)
        {
            if (data >= 0)
            {

                // Example: 0x01 ':' 'F' ':' "PR" ':' "12.5" ':' "3" NUL LF gives address 1, read
                // true, opcode "PR", parameters ["12.5", "3"], and state WAIT_ADDRESS.
                switch(this.ProtocolState)
                {
                    case eProtocolState.eWAIT_ADDRESS:
                        // Any byte, even ':' or a control byte, is taken as the address.
                        this.AdtFrame.address = data;
                        this.ProtocolState = eProtocolState.eWAIT_ADDRESS_SEPARATOR;
                        break;

                    case eProtocolState.eWAIT_ADDRESS_SEPARATOR:
                        if ((char)data == ':')
                        {
                            this.ProtocolState = eProtocolState.eWAIT_WRITE_OR_READ;
                        }
                        else
                        {
                            this.ProtocolState = eProtocolState.eWAIT_ADDRESS;
                        }
                        break;

                    case eProtocolState.eWAIT_WRITE_OR_READ:
                        if ((char)data == 'F')
                        {
                            this.AdtFrame.read = true;
                            this.ProtocolState = eProtocolState.eWAIT_WRITE_OR_READ_SEPARATOR;
                        }
                        else
                        {
                            this.ProtocolState = eProtocolState.eWAIT_ADDRESS;
                        }
                        break;

                    case eProtocolState.eWAIT_WRITE_OR_READ_SEPARATOR:
                        if ((char)data == ':')
                        {
                            this.AdtFrame.opcode = "";
                            this.ProtocolState = eProtocolState.eWAIT_OPCODE_SEPARATOR;
                        }
                        else
                        {
                            this.ProtocolState = eProtocolState.eWAIT_ADDRESS;
                        }
                        break;


                    // Characters gather into opcode until ':' starts the parameters; a NUL here
                    // abandons the frame without queueing it.
                    case eProtocolState.eWAIT_OPCODE_SEPARATOR:
                        if ((char)data == ':')
                        {
                            // A frame ending right after this separator is queued with parameters
                            // still null.
                            this.AdtFrame.parameters = null;
                            this.ProtocolState = eProtocolState.eWAIT_PARAMETERS;
                        }
                        else if ((char)data == '\0')
                        {
                            this.ProtocolState = eProtocolState.eWAIT_ADDRESS;
                        }
                        else
                        {
                            this.AdtFrame.opcode += ((char)data).ToString();
                        }
                        break;

                    case eProtocolState.eWAIT_PARAMETERS:
                        if ((char)data == ':')
                        {
                            this.ProtocolState = eProtocolState.eWAIT_PARAMETERS;
                            // A ':' starts a new parameter; straight after the opcode separator
                            // it also closes an empty first one.
                            if (this.AdtFrame.parameters == null)
                            {
                                this.AdtFrame.parameters = new List<string> { "" };
                            }
                            this.AdtFrame.parameters.Add("");
                        }
                        else if ((char)data == '\0')
                        {

                            // A frame ends at the NUL byte; an LF after it is skipped in
                            // eWAIT_CR.
                            if (this.RequestState == eRequestState.eREQUEST_SENT || this.RequestState == eRequestState.eWAITING_ANSER)
                            {
                                this.RequestState = eRequestState.eNEW_ANSWER;
                            }

                            // Unsolicited frames are queued too; only an outstanding request moves
                            // to NEW_ANSWER.
                            this.ReceivedMessages.Add(this.AdtFrame);
                            this.AdtFrame = new cAdditelFrame();
                            this.lastStringSent = "";
                            this.bError = false;

                            this.ProtocolState = eProtocolState.eWAIT_CR;
                        }
                        else
                        {
                            // The first parameter character creates the list and its first slot;
                            // later ':' bytes open further slots.
                            if (this.AdtFrame.parameters == null)
                            {
                                this.AdtFrame.parameters = new List<string>();
                            }

                            if (this.AdtFrame.parameters.Count == 0)
                            {
                                this.AdtFrame.parameters.Add("");
                            }

                            this.AdtFrame.parameters[this.AdtFrame.parameters.Count - 1] += ((char)data).ToString();
                        }
                        break;


                    // The frame was queued at its NUL: an LF after it ends it, any other byte is
                    // already the next frame's address.
                    case eProtocolState.eWAIT_CR:

                        if ((char)data == '\n' )
                        {
                            this.ProtocolState = eProtocolState.eWAIT_ADDRESS;
                        }
                        else
                        {
                            this.AdtFrame.address = data;
                            this.ProtocolState = eProtocolState.eWAIT_ADDRESS_SEPARATOR;
                        }
                        break;

                }

                // Every received byte restarts the timer. Unlike cCRLFProtocol, a steady stream
                // with no NUL keeps a request from timing out.
                this.MessageTimer.Restart();
            }

            // NEW_ANSWER is exempt, so an unread answer keeps its state until getMessage.
            if (this.RequestState != eRequestState.eSTANDBY && this.RequestState != eRequestState.eNEW_ANSWER && (MessageTimer.ElapsedMilliseconds) > 1000)
            {
                if (RequestState == eRequestState.eREQUEST_TO_SEND)
                {
                    // A frame never collected by getMessageToSend is discarded here.
                    this.MessagesToSend.RemoveAt(0);
                }

                this.RequestState = eRequestState.eSTANDBY;
                this.MessageTimer.Restart();
                this.bError = true;
            }
        }

        public void sendMessage(cAdditelFrame AdtFrame)
        {

            // Calls outside standby are ignored without notice, so only one frame is in flight.
            if (this.RequestState == eRequestState.eSTANDBY)
            {
                this.RequestState = eRequestState.eREQUEST_TO_SEND;
                this.MessageTimer.Restart();
                this.MessagesToSend.Add(AdtFrame);
            }
        }

        public byte[] getMessageToSend()
        {
            if (this.RequestState == eRequestState.eREQUEST_TO_SEND && this.MessagesToSend.Count > 0)
            {
                List<byte> Output = new List<byte>();

                this.lastMessageSent = this.MessagesToSend[0];
                this.MessagesToSend.RemoveAt(0);

                // Example: address 1, read, opcode "PR", parameters ["12.5", "3"] encodes as 0x01
                // ':' 'R' ':' "PR" ':' "12.5" ':' "3" NUL LF. With null parameters it ends with
                // "PR" ':' NUL LF.
                Output.Add((byte)this.lastMessageSent.address);
                Output.Add((byte)':');

                if (this.lastMessageSent.read)
                {
                    Output.Add((byte)'R');
                }
                else
                {
                    Output.Add((byte)'W');
                }

                Output.Add((byte)':');

                // Encoding.Default follows the platform (the ANSI code page on .NET Framework).
                // GetBytes throws on a null string, so opcode must be set.
                Output.AddRange(Encoding.Default.GetBytes(this.lastMessageSent.opcode));

                Output.Add((byte)':');

                if (this.lastMessageSent.parameters != null)
                {
                    for (int i = 0; i < lastMessageSent.parameters.Count; i++)
                    {
                        Output.AddRange(Encoding.Default.GetBytes(this.lastMessageSent.parameters[i]));

                        // Colons go between parameters, not after the last one.
                        if (i < this.lastMessageSent.parameters.Count - 1)
                        {
                            Output.Add((byte)':');
                        }
                    }
                }

                Output.Add((byte)'\0');
                Output.Add((byte)'\n');

                this.RequestState = eRequestState.eREQUEST_SENT;
                this.MessageTimer.Restart();

                return Output.ToArray();
            }

            return null;
        }


        public bool isNewMessagePending()
        {
            return this.ReceivedMessages.Count() > 0;
        }

        public bool isWaitingAnswer()
        {
            return (this.RequestState != eRequestState.eSTANDBY) && (this.RequestState != eRequestState.eNEW_ANSWER);
        }

        public cAdditelFrame getMessage()
        {
            if (this.isNewMessagePending())
            {
                cAdditelFrame Msg = this.ReceivedMessages[0];
                this.ReceivedMessages.RemoveAt(0);

                // Reading any queued frame ends an answered request; in other states the state
                // stays unchanged.
                if (this.RequestState == eRequestState.eNEW_ANSWER)
                {
                    this.RequestState = eRequestState.eSTANDBY;
                }

                return Msg;

            }
            return null;
        }


        public bool isBusy()
        {
            return this.RequestState != eRequestState.eSTANDBY;
        }



    }//Additel Protocol Class
}
