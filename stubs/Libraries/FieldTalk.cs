// Stands in for proconX FieldTalk's MbusAsciiMasterProtocol, which no package registry serves:
// a Modbus ASCII master (functions 03 and 16) over System.IO.Ports.SerialPort, only the members
// cMES calls. As in FieldTalk, register references start at 1 (reference 9 is wire address 8),
// parity is 0 none, 1 odd, 2 even, and the methods return 0 on success.
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;

namespace FieldTalk
{
    public class MbusAsciiMasterProtocol
    {
        public string portName;
        public int baudRate = 19200, dataBits = 8, stopBits = 1, parity = 2;
        int retryCnt, timeout = 1000;
        SerialPort port;

        public void setRetryCnt(int retries) { retryCnt = retries; }

        public void setTimeout(int milliseconds) { timeout = milliseconds; }

        public int openProtocol()
        {
            closeProtocol();
            port = new SerialPort(portName, baudRate, (Parity)parity, dataBits, (StopBits)stopBits)
                { ReadTimeout = timeout, WriteTimeout = timeout };
            port.Open();
            return 0;
        }

        public bool isOpen() { return port != null && port.IsOpen; }

        public void closeProtocol() { port?.Close(); }

        public int readMultipleRegisters(int slaveAddr, int startRef, short[] regArr)
        {
            int n = regArr.Length;
            byte[] reply = Transact(new byte[] { (byte)slaveAddr, 3, (byte)((startRef - 1) >> 8), (byte)(startRef - 1), (byte)(n >> 8), (byte)n }, 3 + 2 * n);
            if (reply == null) return 1;
            for (int i = 0; i < n; i++) regArr[i] = (short)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            return 0;
        }

        public int writeMultipleRegisters(int slaveAddr, int startRef, short[] regArr)
        {
            return writeMultipleRegisters(slaveAddr, startRef, regArr, regArr.Length);
        }

        public int writeMultipleRegisters(int slaveAddr, int startRef, short[] regArr, int refCnt)
        {
            byte[] request = new byte[] { (byte)slaveAddr, 16, (byte)((startRef - 1) >> 8), (byte)(startRef - 1), (byte)(refCnt >> 8), (byte)refCnt, (byte)(2 * refCnt) }
                .Concat(regArr.Take(refCnt).SelectMany(r => new[] { (byte)(r >> 8), (byte)r })).ToArray();
            return Transact(request, 6) == null ? 1 : 0;
        }

        /// <summary>
        /// Sends one frame (':', hex of the bytes and their LRC, CR LF) and returns the reply's bytes
        /// when its line comes within the timeout with the expected length, a right LRC and the
        /// address and function echoed; otherwise retries, and gives null after the last retry.
        /// </summary>
        byte[] Transact(byte[] request, int replyLength)
        {
            string frame = ":" + Hex(request) + Hex(new[] { Lrc(request) }) + "\r\n";
            for (int attempt = 0; attempt <= retryCnt; attempt++)
            {
                try
                {
                    port.DiscardInBuffer();
                    port.Write(frame);
                    string line = "";
                    for (var clock = Stopwatch.StartNew(); !line.EndsWith("\n", StringComparison.Ordinal); line += (char)port.ReadByte())
                        if (clock.ElapsedMilliseconds > timeout) throw new TimeoutException();
                    line = line.Substring(line.LastIndexOf(':') + 1).TrimEnd();
                    byte[] reply = Enumerable.Range(0, line.Length / 2).Select(i => Convert.ToByte(line.Substring(2 * i, 2), 16)).ToArray();
                    if (reply.Length == replyLength + 1 && Lrc(reply) == 0 && reply[0] == request[0] && reply[1] == request[1])
                        return reply;
                }
                catch (Exception) { }   // like FieldTalk, I/O faults come back as a failure code
            }
            return null;
        }

        static byte Lrc(byte[] data) { return (byte)-data.Sum(b => b); }

        static string Hex(byte[] data) { return string.Concat(data.Select(b => b.ToString("X2"))); }
    }
}
