// Stands in for the UsbRelayNet library (USB HID relay boards), which no package registry serves,
// and for the board itself: one plain 8-channel relay board is always found, and its channel states
// can be read back from RelaysEnumerator.Board.Channels. Only the members cUSBRelay calls.
using System;
using System.Collections.Generic;

namespace UsbRelayNet.RelayLib
{
    public class RelayInfo
    {
        public int ChannelsCount { get; } = 8;
        /// <summary>Channel states of the stand-in board; index 0 is channel 1.</summary>
        public bool[] Channels { get; } = new bool[8];
    }

    public class RelaysEnumerator
    {
        public static readonly RelayInfo Board = new RelayInfo();

        public IEnumerable<RelayInfo> CollectInfo() { return new[] { Board }; }
    }

    public class Relay
    {
        readonly RelayInfo info;

        public Relay(RelayInfo info) { this.info = info; }

        public bool IsOpened { get; private set; }

        public void Open() { IsOpened = true; }

        public void Close() { IsOpened = false; }

        public void WriteChannel(int channel, bool on)
        {
            if (!IsOpened) throw new InvalidOperationException("relay board not opened");
            info.Channels[channel - 1] = on;
        }
    }
}
