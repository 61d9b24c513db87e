/*
 * Static fields that hold shared serial state: the last outgoing frame built by SCI.ComponentSCI,
 * receive buffers and the port settings.
 */
namespace K60主控器硬件功能测试
{
    public class PublicVar
    {
        public static byte[] g_ReceiveByteArray;
        public static byte[] g_SendByteArray;
        public static byte[] g_SCIData;
        public static int nowTimeSeconds;
        public static int g_connectTyte;
        public static string g_SCIComNum;
        public static int g_SCIBaudRate;

        public static byte frameCount =0 ;
    }
}
