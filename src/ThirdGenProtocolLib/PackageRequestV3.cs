/*
 * Carries one third-generation request: a payload in DataThree, a scan-board address, a read
 * Length and three waits (SleepTime, Timeout, AfterTimeout) that the accessors apply after writing
 * or reading. The card variant adds SubCardID, and SpendTime receives the elapsed milliseconds of
 * a send.
 */
using Nova.DMLayer.Common.Data;
using ProtocalLibComomon;
using System;

namespace ThirdGenProtocolLib
{
    public class PackageRequestCardV3 : PackageRequestV3
    {
        public int SubCardID { get; set; }
    }

    public class PackageRequestV3 : IPackage
    {
        public byte[] DataThree { get; set; }

        public uint ScanboardAddr { get; set; }

        public int Timeout { get; set; }

        public int AfterTimeout { get; set; }

        public int SleepTime { get; set; }

        /// <summary>
        /// 【插卡式专用】切换端口，0-7 
        /// </summary>
        public int PortIndex { get; set; }

        /// <summary>
        /// 扫描板号
        /// </summary>
        public int ScanBoardIndex { get; set; }

        /// <summary>
        /// 读扫描板调节板需要的读取长度
        /// </summary>
        public int Length { get; set; }

        public DateTime? SendStarTime { get; set; }

        public long SpendTime { get; set; }

        /// <summary>
        /// Copies eight request fields. SendStarTime and SpendTime keep their values, and no
        /// SubCardID is set even when this is a card instance.
        /// </summary>
        public void ChangeToV3Pkg(PackageRequest pkg)
        {
            DataThree = pkg.DataThree;
            ScanboardAddr = pkg.ScanboardAddr;
            Timeout = pkg.Timeout;
            AfterTimeout = pkg.AfterTimeout;
            SleepTime = pkg.SleepTime;
            PortIndex = pkg.PortIndex;
            ScanBoardIndex = pkg.ScanBoardIndex;
            Length = pkg.Length;
        }
    }
}
