/*
 * Drives a SerialPort for a framed protocol in which each frame starts with 0xAA and ends with
 * 0x55. ComponentSCI builds a frame into PublicVar.g_SendByteArray for SCISendData to write, and
 * SCIReceiveData reads one frame while dropping 0xA5 escape bytes. The port methods return false
 * instead of throwing.
 */
using System;
using System.IO.Ports;

namespace K60主控器硬件功能测试
{
    public class SCI
    {
        public Boolean SCIInit(SerialPort Port, string ComNum, int Baud)
        {
            try
            {
                // Closing first lets an open port take new settings; the port is set to 8 data
                // bits, no parity and one stop bit.
                Port.Close();
                Port.PortName      = ComNum;
                Port.BaudRate      = Baud;
                Port.Parity        = Parity.None;
                Port.DataBits      = 8;
                Port.StopBits      = StopBits.One;
                Port.ReadBufferSize= 4096;
                Port.Open();
            }
            catch 
            {
                return false;
            }
            return true;
        }

        public Boolean SCISendData(SerialPort Port,ref Byte[] SendArray )
        {
            try
            {
                Port.Write(SendArray, 0, SendArray.Length);
            }
            catch
            {
                return false;
            }
            return true;
        }

        public Boolean SCIReceiveData(SerialPort Port, ref Byte[] ReceiveArray)
        {
            int receiveSize;
            int i;
            byte current,previous;
            byte flag=0;
            byte frameCount = 0;

            try {           
                receiveSize = Port.BytesToRead;
                // The buffer is fixed at 64 bytes, so a longer frame throws on the index and the
                // method returns false.
                ReceiveArray= new byte[64];
                // Bytes before the 0xAA start marker are thrown away; frameCount counts the bytes
                // read, marker included, and gives position its first value.
                current =(byte) Port.ReadByte();
                while (current != 0Xaa)
                {
                    current = (byte)Port.ReadByte();
                    frameCount++;
                }
                i = 0;
                ReceiveArray[i]=current;
                i++;
                frameCount++;
                previous=current;

                flag = 0;               
                for (byte position = frameCount; ; )
                {
                    current = (byte)Port.ReadByte();
                    // An even flag means the byte is not escaped, so 0x55 ends the frame; in A5 55
                    // the 55 is kept as data.
                    if (current == 0X55 && flag % 2 != 1) break;
                    else if (position > 0 && current == 0XA5) { if (previous != 0XA5) flag = 1; else flag++; }
                    else flag = 0;   
                     
                    // An 0xA5 at an odd place in a run is an escape and is dropped, while the
                    // second of a pair is kept, so A5 A5 stores one A5.
                    if (flag % 2 == 1) {position++; previous=current;}
                    else
                    {ReceiveArray[i]=current;
                    i++;
                    previous=current;}             
                      position++;
                }
                // The closing 0x55 is stored as well, so the buffer holds AA, the payload and 55.
                ReceiveArray[i++]=current;
            }
            catch
            {
                return false;
            }
            return true;
        }
        public Boolean SCIClose(SerialPort Port)
        {
            try
            {
                Port.DiscardInBuffer();
                Port.DiscardOutBuffer();
                Port.Dispose();
                Port.Close();
            }
            catch
            {
                return false;
            }
            return true;
        }

       public  void SetInterrupt(SerialPort Port, int threshold)
       {
            Port.ReceivedBytesThreshold = threshold;
       }

        public void ComponentSCI(int Cmdtype, byte[] data)
       {
           int i;
           int length = data.Length;

           PublicVar.g_SendByteArray = new byte[length+4];

           byte startframe = 0XAA; 
           byte endframe = 0X55;

           PublicVar.g_SendByteArray[0] = startframe;
           // Byte 1 is the size of the whole frame: two data bytes give AA 06 cmd d0 d1 55.
           PublicVar.g_SendByteArray[1] = (byte)(length+4);
           PublicVar.g_SendByteArray[2] = (byte)Cmdtype;

           for (i = 3; i < length + 3; i++)
               PublicVar.g_SendByteArray[i] = data[i-3];

           PublicVar.g_SendByteArray[i] = endframe;
       }
    }
}
