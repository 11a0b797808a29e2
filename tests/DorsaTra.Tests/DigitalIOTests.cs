/*
 * Drives the cUSBRelay and cMES output classes and checks what the device end saw. For the relay
 * it reads the channel array of RelaysEnumerator.Board right after each call. For Modbus it polls
 * register 8 of a unit object listening on each PtyPair, using Within, because those writes arrive
 * asynchronously.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Devices;
using UsbRelayNet.RelayLib;
using Xunit;

namespace DorsaTra.Tests
{
    public class DigitalIOTests
    {
        /// <summary>
        /// Polls condition every 20 ms and returns true as soon as it holds; it returns false only
        /// once more than ms milliseconds have passed with the condition still false.
        /// </summary>
        static bool Within(int ms, Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition()) { if (clock.ElapsedMilliseconds > ms) return false; Thread.Sleep(20); }
            return true;
        }

        [Fact]
        public void UsbRelayDrivesAndReadsBackTheFirstBoard()
        {
            var relay = new cUSBRelay();
            // The array is taken once, before Init, and read again after each write.
            bool[] board = RelaysEnumerator.Board.Channels;
            relay.Init();
            Assert.True(relay.isConnected());
            relay.Output = 0x0105;   // bit 8 is past the board's 8 channels
            Assert.Equal(new[] { true, false, true, false, false, false, false, false }, board);
            relay.setOutput(1, true);
            Assert.True(board[1]);
            // 0x0105 set bits 0, 2 and 8, and bit 8 was dropped, so adding channel 1 gives bits 0
            // to 2, 0x0007.
            Assert.Equal(0x0007, relay.getOutputsState());
            relay.Disconnect();
            Assert.False(relay.isConnected());
        }

        [Fact]
        public void ModbusOutputUnitTakesTheOutputWordAndFollowsAPortChange()
        {
            using (var pty1 = new PtyPair(10))
            using (var pty2 = new PtyPair(11))
            using (var unit1 = new ModbusOutputUnitStandIn())
            using (var unit2 = new ModbusOutputUnitStandIn())
            {
                unit1.Start(pty1.DevicePort, 230400);
                unit2.Start(pty2.DevicePort, 230400);
                var auto = new cMES();
                auto.Connect();
                auto.Output = 0x0F0F;
                // No SerialPort is set on this cMES, so the 30-second wait covers it finding unit1
                // by itself.
                Assert.True(Within(30000, () => unit1.Registers[8] == 0x0F0F), "AUTO finds the unit");
                auto.Disconnect();
                Assert.True(Within(3000, () => !auto.isConnected()));

                var mes = new cMES { SerialPort = pty2.ProgramPort };
                mes.Connect();
                mes.Output = 0x00F0;
                Assert.True(Within(3000, () => unit2.Registers[8] == 0x00F0 && mes.isConnected()));
                mes.setOutput(4, true);   // the unit's outputs are inverted: active clears the bit
                // 0x00F0 with bit 4 cleared is 0x00E0.
                Assert.True(Within(3000, () => unit2.Registers[8] == 0x00E0));
                // Changing SerialPort while connected must carry the current word 0x00E0 to unit1,
                // which still holds 0x0F0F from the first connection.
                mes.SerialPort = pty1.ProgramPort;
                Assert.True(Within(3000, () => unit1.Registers[8] == 0x00E0));
                mes.Disconnect();
                Assert.True(Within(3000, () => !mes.isConnected()));
            }
        }
    }
}
