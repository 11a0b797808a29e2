// Stand-in for the Sensirion flow sensor stream read by DorsaTra.cSensirion (not a real device).
// About every 20 ms it sends 0x7F 0x7F and the raw value as a big-endian signed 16-bit number; the
// driver divides it by 1232. It reads nothing. (The high byte of a value must not be 0x7F.)
namespace Devices
{
    public class SensirionStandIn : DeviceStandIn
    {
        public short Raw = 2464;

        protected override void OnBytes(byte[] data, int count) { }

        protected override void OnTick()
        {
            Send(new byte[] { 0x7F, 0x7F, (byte)(Raw >> 8), (byte)Raw });
        }
    }
}
