// Stand-in for a REPiTEXNet pressure regulator (not a real instrument): answers the TexNET
// requests that DorsaTra's cREPiTEXNet sends, keeps what it is sent and simulates a pressure.
//
// TexNET frame (both directions): 0x02, opcode, payload length (0..255), payload, checksum =
// low byte of (opcode + length + payload bytes). The answer carries the request's opcode. Bytes
// outside a frame (the ASCII "texnet\r\n" line the driver sends first) are skipped.
//
// To extend: add a line to the table in the constructor, On('x', payload => answer); the handler
// gets the request payload and returns the answer payload (new byte[0] for a plain
// acknowledgement, null for no answer at all).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Devices
{
    public class REPiTEXNetStandIn : DeviceStandIn
    {
        public const byte STX = 0x02;

        // What the device keeps (fixed-width fields as the driver writes them).
        public string SerialNumber = "TX000000001";                  // 11 bytes on the wire
        public string Model = "REPi-253-20/0000-1";                  // 20 bytes: range 2500, TexNET, remote sensor
        public string Version = "1.0.0.9";                           // 10 bytes
        public float Setpoint;
        public bool Locked;
        public int Saves;                                            // save commands received
        public byte[] Configuration = { 1, 0, 0, 0, 0, 1 };          // protocol, float temperature offset, sensors
        public byte[] FeedBleed = new byte[64];
        public byte[] Autotuning = new byte[31];                     // general parameters, five int transition status values
        public readonly Dictionary<byte, byte[]> CurveInfo = new Dictionary<byte, byte[]>();       // per sensor id: 38 bytes
        public readonly Dictionary<byte, byte[]> ThermalCompensation = new Dictionary<byte, byte[]>(); // per sensor id: 13 bytes
        public readonly Dictionary<byte, List<byte[]>> Curves = new Dictionary<byte, List<byte[]>>(); // per sensor id: 16-byte curves
        public readonly Dictionary<byte, byte[]> Factors = new Dictionary<byte, byte[]>();         // per get opcode

        // Simulated regulator.
        public enum eState { Stopped, Running, Paused }
        public eState State = eState.Stopped;
        public float Pressure;                 // true pressure, Pa
        public float SensorOffset = 12.5f;     // what the sensors read at zero pressure until zeroed
        public float ZeroCorrection;           // taken by the zero command
        public float Temperature = 23.5f;
        public float TimeConstant = 0.2f;      // s, approach to the setpoint while running
        public int ReadingLength = int.MaxValue; // bytes sent of each reading answer (P, Q, R); fewer gives short replies
        float speed, acceleration;
        readonly Stopwatch clock = Stopwatch.StartNew();
        double lastTime;

        public float Reading { get { return Pressure + SensorOffset - ZeroCorrection; } }

        readonly Dictionary<byte, Func<byte[], byte[]>> handlers = new Dictionary<byte, Func<byte[], byte[]>>();

        protected void On(char opcode, Func<byte[], byte[]> handler) { handlers[(byte)opcode] = handler; }

        public REPiTEXNetStandIn()
        {
            byte[] ack = new byte[0];
            // Readings: local, remote, temperature, speed, acceleration / raw local, raw remote, temperature.
            On('P', p => Cut(Floats(Reading, Reading, Temperature, speed, acceleration)));
            On('Q', p => Cut(Floats(Reading, Reading, Temperature, speed, acceleration)));
            On('R', p => Cut(Floats(Raw(Reading), Raw(Reading), Temperature)));
            // Identification.
            On('n', p => Text(SerialNumber, 20));
            On('N', p => { SerialNumber = Trim(p, 11); return ack; });
            On('m', p => Text(Model, 20));
            On('M', p => { Model = Trim(p, 20); return ack; });
            On('v', p => Text(Version, 10));
            On('h', p => Concat(BitConverter.GetBytes(0x5EED1234u), BitConverter.GetBytes(0x5EED1234u)));
            // Regulation.
            On('T', p => { Setpoint = BitConverter.ToSingle(p, 0); return ack; });
            On('t', p => Floats(Setpoint));
            On('G', p => { State = eState.Running; return ack; });
            On('H', p => { State = eState.Paused; return ack; });
            On('X', p => { State = eState.Stopped; return ack; });
            On('z', p => { ZeroCorrection = Pressure + SensorOffset; return ack; });
            On('a', p => ack);
            // Settings.
            On('L', p => { Locked = true; return ack; });
            On('l', p => { Locked = false; return ack; });
            On('S', p => { Saves++; return ack; });
            On('C', p => { Configuration = Copy(p, 6); return ack; });
            On('c', p => Configuration);
            On('B', p => { FeedBleed = Copy(p, p.Length); return ack; });
            On('b', p => FeedBleed);
            On('A', p => { Autotuning = Copy(p, 31); return ack; });
            On('E', p => { CurveInfo[p[0]] = Copy(p, 38); return ack; });
            On('e', p => Get(CurveInfo, p[0], 38));
            On('D', p => { ThermalCompensation[p[0]] = Copy(p, 13); return ack; });
            On('d', p => Get(ThermalCompensation, p[0], 13));
            On('f', p => { Factors[(byte)'F'] = Copy(p, p.Length); return ack; });
            On('F', p => Factors.TryGetValue((byte)'F', out byte[] f) ? f : Floats(1f));
            On('i', p => { Factors[(byte)'I'] = Copy(p, p.Length); return ack; });
            On('I', p => Factors.TryGetValue((byte)'I', out byte[] f) ? f : Floats(1f));
            // Curves: all at once [id, count, count x 16] or one [id, index, 16].
            On('J', p => { var c = CurvesOf(p[0]); c.Clear(); for (int i = 0; i < p[1]; i++) c.Add(Copy(p, 16, 2 + 16 * i)); return ack; });
            On('j', p => { var c = CurvesOf(p[0]); var a = new List<byte> { p[0], (byte)c.Count }; c.ForEach(a.AddRange); return a.ToArray(); });
            On('K', p => { var c = CurvesOf(p[0]); while (c.Count <= p[1]) c.Add(new byte[16]); c[p[1]] = Copy(p, 16, 2); return ack; });
            On('k', p => { var c = CurvesOf(p[0]); return p[1] < c.Count ? Concat(new[] { p[0], p[1] }, c[p[1]]) : new[] { p[0], p[1] }; });  // no curve: header only
        }

        // ---- frames ----
        readonly List<byte> rx = new List<byte>();

        protected override void OnBytes(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (rx.Count == 0 && data[i] != STX) continue;      // hunting: skips "texnet\r\n" and noise
                rx.Add(data[i]);
                if (rx.Count >= 4 && rx.Count == 4 + rx[2])
                {
                    byte[] frame = rx.ToArray();
                    rx.Clear();
                    byte opcode = frame[1];
                    byte[] payload = Copy(frame, frame[2], 3);
                    if (Checksum(opcode, payload) != frame[frame.Length - 1]) continue;
                    if (handlers.TryGetValue(opcode, out var handler))
                    {
                        byte[] answer;
                        try { answer = handler(payload); } catch (Exception) { answer = null; }  // malformed: no answer
                        if (answer != null) Send(Frame(opcode, answer));
                    }
                }
            }
        }

        public static byte[] Frame(byte opcode, byte[] payload)
        {
            var f = new List<byte> { STX, opcode, (byte)payload.Length };
            f.AddRange(payload);
            f.Add(Checksum(opcode, payload));
            return f.ToArray();
        }

        static byte Checksum(byte opcode, byte[] payload)
        {
            int sum = opcode + payload.Length;
            foreach (byte b in payload) sum += b;
            return (byte)sum;
        }

        // ---- simulation ----
        protected override void OnTick()
        {
            double now = clock.Elapsed.TotalSeconds;
            float dt = (float)(now - lastTime);
            lastTime = now;
            if (dt <= 0) return;
            float target = State == eState.Running ? Setpoint : State == eState.Stopped ? 0 : Pressure;
            float before = Pressure;
            Pressure += (target - Pressure) * (float)(1 - Math.Exp(-dt / TimeConstant));
            float newSpeed = (Pressure - before) / dt;
            acceleration = (newSpeed - speed) / dt;
            speed = newSpeed;
        }

        static float Raw(float reading) { return 100000f + reading * 10f; }

        byte[] Cut(byte[] reading) { return reading.Length > ReadingLength ? Copy(reading, ReadingLength) : reading; }

        // ---- payload helpers ----
        public static byte[] Floats(params float[] values)
        {
            var b = new List<byte>();
            foreach (float v in values) b.AddRange(BitConverter.GetBytes(v));
            return b.ToArray();
        }

        public static byte[] Text(string s, int width) { return Copy(Encoding.ASCII.GetBytes(s), width); }

        static string Trim(byte[] p, int width) { return Encoding.ASCII.GetString(p, 0, Math.Min(width, p.Length)).Replace("\0", ""); }

        /// <summary>count bytes of p from start, zero-padded when p is shorter.</summary>
        public static byte[] Copy(byte[] p, int count, int start = 0)
        {
            byte[] r = new byte[count];
            if (start < p.Length) Array.Copy(p, start, r, 0, Math.Min(count, p.Length - start));
            return r;
        }

        public static byte[] Concat(byte[] a, byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0);
            b.CopyTo(r, a.Length);
            return r;
        }

        static byte[] Get(Dictionary<byte, byte[]> table, byte id, int width)
        {
            if (!table.TryGetValue(id, out byte[] v)) { v = new byte[width]; v[0] = id; }
            return v;
        }

        List<byte[]> CurvesOf(byte id)
        {
            if (!Curves.TryGetValue(id, out var c)) Curves[id] = c = new List<byte[]>();
            return c;
        }
    }
}
