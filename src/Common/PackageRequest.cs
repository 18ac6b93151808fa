/*
 * Plain settable fields of an older card request: its bytes, card address, three timing values,
 * port and card indexes and length, each carried over by the V3 conversion.
 */
namespace Nova.DMLayer.Common.Data
{
    /// <summary>
    /// 旧版数据包，PackageRequestV3.ChangeToV3Pkg 由它转换
    /// </summary>
    public class PackageRequest
    {
        public byte[] DataThree { get; set; }

        public uint ScanboardAddr { get; set; }

        public int Timeout { get; set; }

        public int AfterTimeout { get; set; }

        public int SleepTime { get; set; }

        public int PortIndex { get; set; }

        public int ScanBoardIndex { get; set; }

        public int Length { get; set; }
    }
}
