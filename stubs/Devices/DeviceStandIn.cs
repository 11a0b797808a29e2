// Device stand-in base: not a real instrument. Each derived class is a plain simulated device that
// sits on the device end of a pty pair (socat) and answers what the project's driver sends.
using System;
using System.IO.Ports;
using System.Threading;

namespace Devices
{
    public abstract class DeviceStandIn : IDisposable
    {
        protected SerialPort Port;
        Thread thread;
        volatile bool running;

        /// <summary>Opens the device end of the pty and serves it on a background thread.</summary>
        public void Start(string portName, int baudRate = 115200)
        {
            Port = new SerialPort(portName, baudRate) { ReadTimeout = 20 };
            Port.Open();
            running = true;
            thread = new Thread(Loop) { IsBackground = true, Name = GetType().Name };
            thread.Start();
        }

        void Loop()
        {
            byte[] buffer = new byte[1024];
            while (running)
            {
                int n = 0;
                try { n = Port.Read(buffer, 0, buffer.Length); }
                catch (TimeoutException) { }
                catch (Exception) { if (!running) break; Thread.Sleep(20); }
                try
                {
                    lock (this)
                    {
                        if (n > 0) OnBytes(buffer, n);
                        OnTick();
                    }
                }
                catch (Exception) { if (!running) break; }
            }
        }

        /// <summary>Bytes received from the driver.</summary>
        protected abstract void OnBytes(byte[] data, int count);

        /// <summary>Called about every 20 ms, for streaming devices and simulated physics.</summary>
        protected virtual void OnTick() { }

        protected void Send(byte[] data) { Port.Write(data, 0, data.Length); }

        protected void Send(string text) { Port.Write(text); }

        public void Dispose()
        {
            running = false;
            thread?.Join(1000);
            try { Port?.Close(); } catch (Exception) { }
        }
    }
}
