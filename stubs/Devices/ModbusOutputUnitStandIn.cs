// Device stand-in for the Modbus ASCII output unit behind cMES (not a real instrument): a plain unit
// at Modbus address 16 holding 64 registers, answering read holding registers (03) and write
// multiple registers (16). Registers are indexed by wire address: the driver's reference 9 is
// Registers[8], its output word.
using System;
using System.Linq;
using System.Text;

namespace Devices
{
    public class ModbusOutputUnitStandIn : DeviceStandIn
    {
        public readonly short[] Registers = new short[64];
        string line = "";

        protected override void OnBytes(byte[] data, int count)
        {
            foreach (char c in Encoding.ASCII.GetString(data, 0, count))
            {
                if (c == ':') line = "";
                else if (c == '\n') { Answer(line.TrimEnd('\r')); line = ""; }
                else line += c;
            }
        }

        void Answer(string hex)
        {
            byte[] f = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            if (f.Length < 7 || f[0] != 16 || (byte)f.Sum(b => b) != 0) return;
            int start = f[2] << 8 | f[3], n = f[4] << 8 | f[5];
            byte[] reply;
            if (f[1] == 3)
                reply = new byte[] { 16, 3, (byte)(2 * n) }.Concat(Registers.Skip(start).Take(n).SelectMany(r => new[] { (byte)(r >> 8), (byte)r })).ToArray();
            else if (f[1] == 16)
            {
                for (int i = 0; i < n; i++) Registers[start + i] = (short)(f[7 + 2 * i] << 8 | f[8 + 2 * i]);
                reply = f.Take(6).ToArray();
            }
            else return;
            Send(":" + string.Concat(reply.Select(b => b.ToString("X2"))) + ((byte)-reply.Sum(b => b)).ToString("X2") + "\r\n");
        }
    }
}
