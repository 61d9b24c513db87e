/*
 * Sends one framed command over a serial port and prints the reply: SCI builds the frame into
 * PublicVar.g_SendByteArray, sends it, and reads the answer into PublicVar.g_ReceiveByteArray
 * before the port is closed.
 */
using System;
using System.IO.Ports;

namespace K60主控器硬件功能测试
{
    /// <summary>
    /// Plays the caller's part: PORT BAUD CMD [DATA...], data bytes in hex. Sends one command
    /// frame and prints it and the frame that comes back.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            SCI sci = new SCI();
            SerialPort port = new SerialPort();
            PublicVar.g_SCIComNum = args[0];
            PublicVar.g_SCIBaudRate = int.Parse(args[1]);
            if (!sci.SCIInit(port, PublicVar.g_SCIComNum, PublicVar.g_SCIBaudRate))
            {
                Console.WriteLine("Opening the port failed: " + PublicVar.g_SCIComNum);
                return;
            }
            // Set after opening so reads from a board that never answers give up after one second.
            port.ReadTimeout = 1000;

            // Bytes from the fourth argument on; with exactly three arguments the frame carries
            // only the command.
            byte[] data = new byte[args.Length - 3];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(args[i + 3], 16);
            sci.ComponentSCI(int.Parse(args[2]), data);
            sci.SCISendData(port, ref PublicVar.g_SendByteArray);
            Console.WriteLine("Sent:     " + BitConverter.ToString(PublicVar.g_SendByteArray).Replace('-', ' '));

            // The second byte of a frame is its length (0x06 for command 1 with two data bytes),
            // so only that many bytes of the 64-byte receive buffer are printed.
            if (sci.SCIReceiveData(port, ref PublicVar.g_ReceiveByteArray))
                Console.WriteLine("Received: " + BitConverter.ToString(PublicVar.g_ReceiveByteArray, 0, PublicVar.g_ReceiveByteArray[1]).Replace('-', ' '));
            else
                Console.WriteLine("Receiving failed");
            sci.SCIClose(port);
        }
    }
}
