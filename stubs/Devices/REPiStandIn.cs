// Stand-in for a REPi pressure regulator (text lines, driver DorsaTra.cREPi over cCRLFProtocol); not a
// real instrument. Lines end with CR/LF; pressures are in kPa. Answers, as the driver reads them:
//   c -> r=<range>, n=<serial>, OK      l -> l=<pressure>
//   p=<setpoint> / G (run) / g (pause) / s (stop) -> OK      anything else -> ERRO!
// While running the pressure moves toward the setpoint, paused it holds (less Leak), stopped it returns to zero.
using System;
using System.Globalization;
using System.Text;

namespace Devices
{
    public class REPiStandIn : DeviceStandIn
    {
        public int Range = 800;
        public string SerialNumber = "REPI0001";
        public double Pressure;   // kPa
        public double Setpoint;   // kPa
        public bool Running;
        public bool Paused;
        public double Leak;       // kPa lost per tick while paused (negative: gained), for leak tests
        public string Unanswered; // a command that gets no answer once (a lost line)

        readonly StringBuilder line = new StringBuilder();

        protected override void OnBytes(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                char c = (char)data[i];
                if (c != '\r' && c != '\n') { line.Append(c); continue; }
                if (line.Length > 0) Answer(line.ToString());
                line.Clear();
            }
        }

        void Answer(string cmd)
        {
            double value;
            if (cmd == Unanswered) Unanswered = null;
            else if (cmd == "c") Send("r=" + Range + "\r\nn=" + SerialNumber + "\r\nOK\r\n");
            else if (cmd == "l") Send("l=" + Pressure.ToString("0.000", CultureInfo.InvariantCulture) + "\r\n");
            else if (cmd.StartsWith("p=") && double.TryParse(cmd.Substring(2).Replace(',', '.'),
                NumberStyles.Float, CultureInfo.InvariantCulture, out value)) { Setpoint = value; Send("OK\r\n"); }
            else if (cmd == "G") { Running = true; Paused = false; Send("OK\r\n"); }
            else if (cmd == "g") { Paused = true; Send("OK\r\n"); }
            else if (cmd == "s") { Running = false; Paused = false; Send("OK\r\n"); }
            else Send("ERRO!\r\n");
        }

        protected override void OnTick()
        {
            double target = Running ? Setpoint : 0;
            if (!Paused) Pressure += Math.Max(-5, Math.Min(5, target - Pressure));
            else Pressure -= Leak;
        }
    }
}
