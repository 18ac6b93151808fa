// Stand-in: a controller's self-test tool and cabinet API, reached by its IP address. The controller
// can't be had here: both write to and read from the in-memory receiving cards (ReceivingCards).
using SI.ControllerNetworkLayer;
using Singleton;
using Stubs;
using System.Collections.Generic;

namespace SI.ControllerMode.XxController
{
    public class XxControllerSelfTestToolController : AbstractService<XxControllerSelfTestToolController>
    {
        public bool WriteCardV1(string ip, SelfTestWriteRequestCard request, int timeout)
        {
            return ReceivingCards.Write(ip, request);
        }

        /// <summary>
        /// The bytes read in base64, or null
        /// </summary>
        public string GetCardV1(string ip, SelfTestReadRequestCard request, int timeout)
        {
            return ReceivingCards.Read(ip, request);
        }
    }

    public class XxControllerCabinetController : AbstractService<XxControllerCabinetController>
    {
        public bool MxPutCabinetRvCardBinAsync(string ip, List<ulong> ids, string binBase64, bool waitForResult)
        {
            return ReceivingCards.PutBinPage(ip, binBase64);
        }
    }
}
