/*
 * Frames text lines over a byte stream and tracks one request at a time. The caller passes each
 * received byte to poll, or a negative value when there is none. poll collects printable
 * characters into a line; on CR or LF it queues the line, unless the line repeats the last sent
 * text as an echo. sendMessage queues a message only from standby. getMessageToSend then returns
 * it with the terminator chosen by ProtocolMode, and getMessage pops received lines. poll must run
 * regularly, since it also applies the 200 ms timeout that returns to standby and raises the error
 * flag.
 */
namespace DorsaTra
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Diagnostics;


    class cCRLFProtocol
    {
        /// <summary>
        /// Completed lines, oldest first; getMessage always takes index 0.
        /// </summary>
        List<string> ReceivedMessages;
        /// <summary>
        /// Holds at most one message: sendMessage adds only in standby, and standby is reached
        /// again only after getMessageToSend or the timeout has emptied it.
        /// </summary>
        List<string> MessagesToSend;

        /// <summary>
        /// Restarted on each completed line and each send step, not on single bytes, so a line left
        /// unfinished for 200 ms still times out.
        /// </summary>
        Stopwatch MessageTimer;

        string rxString;
        /// <summary>
        /// Outgoing text without its terminator. A received line equal to it counts as echo. It is
        /// cleared by the first non-echo line, so a later identical answer is kept.
        /// </summary>
        string lastStringSent;
        bool bIgnoreEcho;

        /// <summary>
        /// True until the first accepted line, and set again by every timeout.
        /// </summary>
        bool bError;

        public enum eProtocolMode
        {
            eCRLF,
            eLF,
            eCR
        }
        public eProtocolMode ProtocolMode;

        enum eRequestState
        {
            eSTANDBY,
            eREQUEST_TO_SEND,
            eREQUEST_SENT,
            eWAITING_ANSER,
            eNEW_ANSWER
        }

        /// <summary>
        /// Normal path: STANDBY, REQUEST_TO_SEND (sendMessage), REQUEST_SENT (getMessageToSend),
        /// WAITING_ANSER (echo seen), NEW_ANSWER (other line), back to STANDBY (getMessage or
        /// timeout).
        /// </summary>
        eRequestState RequestState;

        public cCRLFProtocol()
        {
            this.ReceivedMessages = new List<string>();
            this.ReceivedMessages.Clear();

            this.MessagesToSend = new List<string>();
            this.MessagesToSend.Clear();

            rxString = "";
            bIgnoreEcho = true;
            lastStringSent = "";

            RequestState = eRequestState.eSTANDBY;

            MessageTimer = new Stopwatch();
            MessageTimer.Start();

            bError = true;
            ProtocolMode = eProtocolMode.eCRLF;
        }

        public bool Error()
        {
            return bError;
        }


        public void poll(int data)
        {
            // A negative value means no byte this call; the timeout check below still runs.
            if (data >= 0)
            {
                // Only 0x20 to 0x7E are stored, so terminators and other control bytes never reach
                // the queued text.
                if (((char)data >= 0x20) && ((char)data <= 0x7E)) //Considera apenas Ascii imprimíveis
                {
                    rxString += ((char)data).ToString();
                }

                // Each terminator closes a line, so in CRLF the second byte finds an empty buffer
                // and is skipped by the length check.
                if ((char)data == '\n' || (char)data == '\r') //Termina com \n ou \r
                {
                    if (rxString.Length >0)
                    {
                        if (this.bIgnoreEcho && this.lastStringSent != null && this.lastStringSent.Length > 0) //Ignora Echo
                        {
                            // Example: after "RD" is sent, the device echoes "RD" and the line is
                            // dropped with state WAITING_ANSER; a following "12.5" is queued and
                            // the state becomes NEW_ANSWER.
                            if (rxString!=this.lastStringSent)
                            {
                                if(this.RequestState == eRequestState.eREQUEST_SENT || this.RequestState == eRequestState.eWAITING_ANSER)
                                {
                                    this.RequestState = eRequestState.eNEW_ANSWER;
                                }

                                this.ReceivedMessages.Add(rxString);
                                this.lastStringSent = "";

                                this.bError = false;

                            }
                            else
                            {
                                // Set whatever the current state is, and lastStringSent stays, so
                                // a repeated echo is dropped too.
                                this.RequestState = eRequestState.eWAITING_ANSER;
                            }

                            rxString = "";

                            MessageTimer.Restart();

                        }
                        else //Chegou um string sem que feça um echo
                        {
                            if (this.RequestState == eRequestState.eREQUEST_SENT || this.RequestState == eRequestState.eWAITING_ANSER)
                            {
                                this.RequestState = eRequestState.eNEW_ANSWER;
                            }

                            this.ReceivedMessages.Add(rxString);

                            rxString = "";

                            MessageTimer.Restart();

                            this.bError = false;
                        }

                    }
                }
            }

            // Also fires in NEW_ANSWER while the answer is still unread, which drops the request
            // to standby.
            if (this.RequestState != eRequestState.eSTANDBY && (MessageTimer.ElapsedMilliseconds) > 200)
            {
                if (RequestState == eRequestState.eREQUEST_TO_SEND)
                {
                    // A message never collected by getMessageToSend is discarded here.
                    this.MessagesToSend.RemoveAt(0);
                }

                this.RequestState = eRequestState.eSTANDBY;
                this.MessageTimer.Restart();
                this.bError = true;
            }
        }

        public void sendMessage(string msg)
        {

            // Calls outside standby are ignored without notice.
            if (this.RequestState == eRequestState.eSTANDBY)
            {
                this.RequestState = eRequestState.eREQUEST_TO_SEND;
                this.MessageTimer.Restart();
                this.MessagesToSend.Add(msg);
            }
        }

        public string getMessageToSend()
        {
            // Returns null unless a message is waiting, so each message is handed out once.
            if (this.RequestState == eRequestState.eREQUEST_TO_SEND && this.MessagesToSend.Count > 0)
            {
                this.lastStringSent = this.MessagesToSend[0];
                this.MessagesToSend.RemoveAt(0);

                this.RequestState = eRequestState.eREQUEST_SENT;
                this.MessageTimer.Restart();

                if(this.ProtocolMode == eProtocolMode.eCR)
                {
                    return this.lastStringSent + "\r";
                }
                else if(this.ProtocolMode == eProtocolMode.eLF)
                {
                    return this.lastStringSent + "\n";
                }
                else
                {
                    return this.lastStringSent + "\r\n";
                }
            }

            return null;
        }

        public bool isNewMessagePending()
        {
            return this.ReceivedMessages.Count() > 0;
        }

        public bool isWaitingAnswer()
        {
            // Unlike isBusy, this is false once an answer has arrived.
            return (this.RequestState != eRequestState.eSTANDBY) && (this.RequestState != eRequestState.eNEW_ANSWER);
        }

        public string getMessage()
        {
            if (this.isNewMessagePending())
            {
                string Msg = this.ReceivedMessages[0];
                this.ReceivedMessages.RemoveAt(0);

                // Reading any line ends an answered request; lines read in other states leave the
                // state unchanged.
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

    }
}
