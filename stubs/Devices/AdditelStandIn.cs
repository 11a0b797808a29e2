// Stand-in for an Additel pressure calibrator (frames, driver DorsaTra.cAdditel over cAdditelProtocol);
// not a real instrument. The driver sends <address>:R|W:<opcode>:<parameters>\0\n; answers are
// <address>:F:<opcode>:<parameters separated by ':'>\0\n, ended as the driver ends its own.
//   OCODE -> serial number      OUNIT:<unit> -> OK (sets the unit)      MRMD -> <pressure>:<unit>
// It starts in PSI, so the driver has to set kPa; the pressure holds at Pressure (kPa).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Devices
{
    public class AdditelStandIn : DeviceStandIn
    {
        public string SerialNumber = "ADT0001";
        public string Unit = "PSI";
        public double Pressure = 250.0;   // kPa
        public string NextReading;        // sent once as the next MRMD answer, as it stands

        readonly List<byte> frame = new List<byte>();

        protected override void OnBytes(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (data[i] != 0) { if (data[i] != '\n') frame.Add(data[i]); continue; }
                if (frame.Count > 4) Answer(frame[0], Encoding.ASCII.GetString(frame.ToArray(), 2, frame.Count - 2).Split(':'));
                frame.Clear();
            }
        }

        // parts: R|W, opcode, parameters...
        void Answer(byte address, string[] parts)
        {
            if (parts.Length < 2) return;
            string reply;
            if (parts[1] == "OCODE") reply = SerialNumber;
            else if (parts[1] == "OUNIT" && parts.Length > 2) { Unit = parts[2]; reply = "OK"; }
            else if (parts[1] == "MRMD" && NextReading != null) { reply = NextReading; NextReading = null; }
            else if (parts[1] == "MRMD")
                reply = (Unit == "KPA" ? Pressure : Pressure / 6.894757).ToString("0.000", CultureInfo.InvariantCulture) + ":" + Unit;
            else reply = "ERR";
            var output = new List<byte> { address };
            output.AddRange(Encoding.ASCII.GetBytes(":F:" + parts[1] + ":" + reply));
            output.Add(0);
            output.Add((byte)'\n');
            Send(output.ToArray());
        }
    }
}
