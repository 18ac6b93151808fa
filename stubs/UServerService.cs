// Stand-in: UServer, the server that commands the controllers by their IP address. It can't be had
// here: it writes to and reads from the in-memory receiving cards (ReceivingCards).
using Singleton;
using Stubs;
using System.Collections.Generic;

namespace SI.ControllerNetworkLayer.CSharp
{
    public class UServerService : AbstractService<UServerService>
    {
        public bool WriteData(string ip, SelfTestWriteUServer request, int timeout)
        {
            return ReceivingCards.Write(ip, request);
        }

        /// <summary>
        /// The bytes read in base64, or null
        /// </summary>
        public string GetData(string ip, SelfTestReadUServer request)
        {
            return ReceivingCards.Read(ip, request);
        }

        public bool MxPutBinAsyncUServer(string ip, List<ulong> ids, string binBase64, bool waitForResult)
        {
            return ReceivingCards.PutBinPage(ip, binBase64);
        }
    }
}
