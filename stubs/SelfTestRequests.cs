// Stand-in: the self-test requests of the controllers' network layer, as the accessors build them.
namespace SI.ControllerNetworkLayer
{
    public class SelfTestWriteRequestCard
    {
        public SelfTestWriteRequestCard(int outputId, int scanIndex, uint scanboardAddr, byte[] data, int portIndex, bool isBroadcast, int subCardId)
        {
            OutputId = outputId;
            ScanIndex = scanIndex;
            ScanboardAddr = scanboardAddr;
            Data = data;
            IsBroadcast = isBroadcast;
            SubCardID = subCardId;
        }

        public int OutputId { get; }

        public int ScanIndex { get; }

        public uint ScanboardAddr { get; }

        public byte[] Data { get; }

        public bool IsBroadcast { get; }

        /// <summary>
        /// 255: every sub-card
        /// </summary>
        public int SubCardID { get; set; }
    }

    public class SelfTestReadRequestCard
    {
        public SelfTestReadRequestCard(int outputId, int scanIndex, uint scanboardAddr, int length, int portIndex, int subCardId)
        {
            OutputId = outputId;
            ScanIndex = scanIndex;
            ScanboardAddr = scanboardAddr;
            Length = length;
            SubCardID = subCardId;
        }

        public int OutputId { get; }

        public int ScanIndex { get; }

        public uint ScanboardAddr { get; }

        public int Length { get; }

        public int SubCardID { get; }
    }
}

namespace SI.ControllerNetworkLayer.CSharp
{
    public class SelfTestWriteUServer : SelfTestWriteRequestCard
    {
        public SelfTestWriteUServer(int outputId, int scanIndex, uint scanboardAddr, byte[] data, bool isBroadcast, int subCardId)
            : base(outputId, scanIndex, scanboardAddr, data, 0, isBroadcast, subCardId)
        {
        }
    }

    public class SelfTestReadUServer : SelfTestReadRequestCard
    {
        public SelfTestReadUServer(int outputId, int scanIndex, int scanboardAddr, int subCardId, int length)
            : base(outputId, scanIndex, (uint)scanboardAddr, length, 0, subCardId)
        {
        }
    }
}
