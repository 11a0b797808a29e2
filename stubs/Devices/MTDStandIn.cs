// Stand-in for an MTD flow meter (not a real instrument): answers the TexNET requests that
// DorsaTra's cMTD sends, in the frame format of cTexNET (built with REPiTEXNetStandIn's helpers).
// The ASCII "texnet\r\n" the driver sends at 19200 and again at 115200 is skipped while hunting
// for STX. 'F' -> flow, temperature; 'R' -> raw, temperature (floats). Each set opcode (upper case:
// C D E M N P A, and I J per part) keeps its payload and the matching get opcode (lower case)
// answers it back; S (save), L (lock) and l (unlock) are acknowledged; v and h give the version
// and the two firmware checksums. Sets are acknowledged with an empty payload.
using System;
using System.Collections.Generic;

namespace Devices
{
    public class MTDStandIn : DeviceStandIn
    {
        public float Flow = 12.5f;
        public float Raw = 34567f;
        public float Temperature = 23.5f;
        public string Version = "2.1.0";
        public bool Locked = true;
        public int Saves;
        /// <summary>What was written, by set opcode (and part for I and J).</summary>
        public readonly Dictionary<string, byte[]> Memory = new Dictionary<string, byte[]>
        {
            ["M"] = REPiTEXNetStandIn.Text("FT00153/2101B23000", 20),
            ["N"] = REPiTEXNetStandIn.Text("MTD0000001", 20),
            ["P"] = new byte[] { 1, 1, 3, 0, 0, 0 },
            ["A"] = new byte[] { 0x40 },
        };

        readonly List<byte> rx = new List<byte>();

        protected override void OnBytes(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (rx.Count == 0 && data[i] != REPiTEXNetStandIn.STX) continue;
                rx.Add(data[i]);
                if (rx.Count < 4 || rx.Count != 4 + rx[2]) continue;
                byte[] payload = REPiTEXNetStandIn.Copy(rx.ToArray(), rx[2], 3);
                byte[] frame = REPiTEXNetStandIn.Frame(rx[1], payload);
                rx.Clear();
                if (frame[frame.Length - 1] != data[i]) continue;     // checksum
                byte[] answer = Answer((char)frame[1], payload);
                if (answer != null) Send(REPiTEXNetStandIn.Frame(frame[1], answer));
            }
        }

        byte[] Answer(char opcode, byte[] p)
        {
            byte[] kept;
            switch (opcode)
            {
                case 'F': return REPiTEXNetStandIn.Floats(Flow, Temperature);
                case 'R': return REPiTEXNetStandIn.Floats(Raw, Temperature);
                case 'v': return REPiTEXNetStandIn.Text(Version, 10);
                case 'h': return REPiTEXNetStandIn.Concat(BitConverter.GetBytes(0xC0FFEEu), BitConverter.GetBytes(0xC0FFEEu));
                case 'S': Saves++; return new byte[0];
                case 'L': Locked = true; return new byte[0];
                case 'l': Locked = false; return new byte[0];
                case 'I': case 'J': Memory[opcode + "" + p[1]] = p; return new byte[0];
                case 'i': case 'j':
                    return Memory.TryGetValue(char.ToUpper(opcode) + "" + p[1], out kept) ? kept : new byte[] { 0, p[1] };
                case 'C': case 'D': case 'E': case 'M': case 'N': case 'P': case 'A':
                    Memory[opcode.ToString()] = p; return new byte[0];
                case 'c': case 'd': case 'e': case 'm': case 'n': case 'p': case 'a':
                    return Memory.TryGetValue(char.ToUpper(opcode).ToString(), out kept) ? kept : new byte[40];
                default: return null;
            }
        }
    }
}
