// Stand-in for an MF700 flow meter as DorsaTra.cMF700 reads it (not a real device). About every
// 20 ms it sends a 20-character line, the flow first with '.' as decimal mark and then fields after
// ';' ("   12.345;SLPM;MF700"), ended by CR LF. Readings alternate Flow + Ripple and Flow - Ripple.
// Silent stops the stream. It reads nothing.
using System.Globalization;

namespace Devices
{
    public class MF700StandIn : DeviceStandIn
    {
        public double Flow = 12.345;
        public double Ripple;
        public bool Silent;
        int sign = 1;

        protected override void OnBytes(byte[] data, int count) { }

        protected override void OnTick()
        {
            if (Silent) return;
            sign = -sign;
            Send((Flow + sign * Ripple).ToString("0.000", CultureInfo.InvariantCulture).PadLeft(9) + ";SLPM;MF700\r\n");
        }
    }
}
