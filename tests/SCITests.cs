/*
 * Runs SCI against a stub board script that creates a serial device at a temporary path and echoes
 * back every byte written to it. xUnit builds a fresh fixture per test, so the constructor starts
 * the stub and waits for its device, and Dispose stops it and deletes the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace K60主控器硬件功能测试
{
    /// <summary>
    /// Each test gets its own stand-in board (stubs/k60.sh), a port that echoes every byte back.
    /// </summary>
    public class SCITests : IDisposable
    {
        /// <summary>
        /// A fresh temporary directory per fixture gives each stub its own device path.
        /// </summary>
        readonly string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "ttyK60");
        readonly Process board;
        readonly SerialPort port = new SerialPort { ReadTimeout = 500 };
        readonly SCI sci = new SCI();

        public SCITests()
        {
            board = Process.Start(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/k60.sh"), path);
            // Opening the port needs the device the stub creates, so wait up to five seconds for
            // it to appear.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(path), 5000));
        }

        public void Dispose()
        {
            port.Dispose();
            board.Kill();
            board.WaitForExit();
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        // Sends bytes and reads one frame back; null when SCIReceiveData returns false.
        byte[] Echo(params byte[] sent)
        {
            Assert.True(sci.SCISendData(port, ref sent));
            byte[] received = null;
            return sci.SCIReceiveData(port, ref received) ? received : null;
        }

        /// <summary>
        /// Received frames come back in a 64-byte buffer with the rest left zero; Array.Resize
        /// zero-fills, so Padded(0xAA, 0x55) is 0xAA, 0x55 and 62 zeros.
        /// </summary>
        static byte[] Padded(params byte[] frame)
        {
            Array.Resize(ref frame, 64);
            return frame;
        }

        [Fact]
        public void InitOpensPortAtBaudOrFails()
        {
            Assert.True(sci.SCIInit(port, path, 115200));
            Assert.True(port.IsOpen);
            Assert.Equal(115200, port.BaudRate);
            Assert.False(sci.SCIInit(new SerialPort(), path + "-none", 9600));
        }

        [Fact]
        public void ComponentSCIBuildsFrame()
        {
            sci.ComponentSCI(1, new byte[] { 0x10, 0x20 });
            Assert.Equal(new byte[] { 0xAA, 0x06, 0x01, 0x10, 0x20, 0x55 }, PublicVar.g_SendByteArray);
        }

        [Fact]
        public void SendAndReceiveFrame()
        {
            sci.SCIInit(port, path, 115200);
            // The 0x01, 0x55, 0xA5 sent before the 0xAA header are dropped; a second read with
            // nothing sent fails, as do send and receive once the port is closed.
            Assert.Equal(Padded(0xAA, 0x06, 0x01, 0x10, 0x20, 0x55), Echo(0x01, 0x55, 0xA5, 0xAA, 0x06, 0x01, 0x10, 0x20, 0x55));
            byte[] received = null;
            Assert.False(sci.SCIReceiveData(port, ref received));
            port.Close();
            byte[] frame = { 0xAA, 0x55 };
            Assert.False(sci.SCISendData(port, ref frame));
            Assert.False(sci.SCIReceiveData(port, ref received));
        }

        [Fact]
        public void ReceiveRulesForEscapesAndLength()
        {
            sci.SCIInit(port, path, 115200);
            // Leading 0x01, 0x02 are skipped and each 0xA5 makes the next byte literal: A5 A5
            // gives A5, A5 55 gives 55 and A5 AA gives AA, so only the final 0x55 ends the frame.
            Assert.Equal(Padded(0xAA, 0x0C, 0x01, 0xA5, 0x03, 0x55, 0x04, 0xAA, 0x02, 0x55),
                Echo(0x01, 0x02, 0xAA, 0x0C, 0x01, 0xA5, 0xA5, 0x03, 0xA5, 0x55, 0x04, 0xA5, 0xAA, 0x02, 0x55));
            byte[] Frame(int dataBytes) => new byte[] { 0xAA }.Concat(Enumerable.Repeat((byte)0x01, dataBytes)).Append((byte)0x55).ToArray();
            // Frame(n) is n+2 bytes, so 62 data bytes fill the 64-byte buffer exactly and 63
            // overflow it, making the receive fail.
            Assert.Equal(Frame(62), Echo(Frame(62)));
            Assert.Null(Echo(Frame(63)));
        }

        [Fact]
        public void ThresholdHoldsDataReceivedBack()
        {
            sci.SCIInit(port, path, 115200);
            sci.SetInterrupt(port, 6);
            ManualResetEventSlim fired = new ManualResetEventSlim();
            port.DataReceived += (s, e) => fired.Set();
            // With SetInterrupt(port, 6), the 4 echoed bytes must not raise DataReceived within
            // 500 ms, while 2 more, making 6, must.
            port.Write(new byte[4], 0, 4);
            Assert.False(fired.Wait(500));
            port.Write(new byte[2], 0, 2);
            Assert.True(fired.Wait(2000));
        }

        [Fact]
        public void CloseClosesOnce()
        {
            sci.SCIInit(port, path, 115200);
            Assert.True(sci.SCIClose(port));
            Assert.False(port.IsOpen);
            Assert.False(sci.SCIClose(port));
        }
    }
}
