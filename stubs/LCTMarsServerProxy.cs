// Stand-in: the Mars server proxy, which commands the controllers by their name. The Mars server
// can't be had here: it writes to and reads from the in-memory receiving cards (ReceivingCards).
using Singleton;
using Stubs;

namespace SI.MarsProxy.Mars
{
    public class LCTMarsServerProxy : AbstractService<LCTMarsServerProxy>
    {
        /// <summary>
        /// Sender 255, port 255 and scan index 65535 address every value of that part
        /// </summary>
        public bool WriteData(byte[] data, uint scanboardAddr, string controllerName, byte senderIndex, byte portIndex, ushort scanIndex, int timeout, string remark = "", byte deviceType = 1)
        {
            return ReceivingCards.Write(controllerName, scanboardAddr, senderIndex == 255 ? ReceivingCards.Any : senderIndex, portIndex == 255 ? ReceivingCards.Any : portIndex, scanIndex == 65535 ? ReceivingCards.Any : scanIndex, ReceivingCards.Any, data);
        }

        public bool ReadData(out byte[] data, uint scanboardAddr, int length, string controllerName, byte portIndex, ushort scanIndex, int timeout, string remark, byte senderIndex)
        {
            data = ReceivingCards.Read(controllerName, scanboardAddr, senderIndex, portIndex, scanIndex, ReceivingCards.Any, length);
            return data != null;
        }
    }
}
