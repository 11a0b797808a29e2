// Stand-in for an Alicat mass flow controller as cAlicatFlowControler drives it (not a real device).
// Lines end with CR. "a" polls; the answer is "A <pressure> <temperature> <volumetric flow>
// <mass flow> <setpoint> Air" with '.' as decimal mark. "AS<value>" sets the setpoint, "AC" starts
// regulating (the flow goes to the setpoint), "AHP" holds the valve (flow kept) and "AHC" closes it
// (flow 0); each is answered with a data line, which the driver takes as acknowledgement.
using System.Globalization;
using System.Text;

namespace Devices
{
    public class AlicatStandIn : DeviceStandIn
    {
        readonly StringBuilder line = new StringBuilder();

        public double Setpoint;
        public double MassFlow = 0.480;

        protected override void OnBytes(byte[] data, int count)
        {
            for (int i = 0; i < count; i++)
            {
                char c = (char)data[i];
                if (c != '\r' && c != '\n') { line.Append(c); continue; }
                string command = line.ToString();
                line.Clear();
                if (command.Length == 0) continue;
                if (command.StartsWith("AS"))
                    double.TryParse(command.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out Setpoint);
                else if (command == "AC") MassFlow = Setpoint;
                else if (command == "AHC") MassFlow = 0;
                else if (command != "a" && command != "AHP") continue;
                Send(string.Format(CultureInfo.InvariantCulture,
                    "A +014.70 +025.00 {0:0.000} {0:0.000} {1:0.000} Air\r", MassFlow, Setpoint));
            }
        }
    }
}
