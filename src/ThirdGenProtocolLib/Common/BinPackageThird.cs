/*
 * Builds one binary page from a list of request blocks: a 64-byte header starting with ASCII
 * "RCCB", followed by each block as a 32-byte header plus its DataThree bytes. GetBinPage calls
 * GetArrayByBlockList, which writes the blocks first and then patches the total length, a 16-bit
 * byte-sum checksum and a fixed sequence number back into the header, so the patching must follow
 * the writes. All multi-byte fields are little-endian.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ThirdGenProtocolLib.Common
{
    /// <summary>
    /// 三代协议整个版本
    /// </summary>
  public class BinPackageThird
    {
        /// <summary>
        /// 获得一屏的数据
        /// </summary>
      public byte[] GetBinPage(List<PackageRequestV3> tlvBinPackage)
        {
            // Stays null when the list is null or empty, because GetArrayByBlockList then returns
            // false.
            byte[] binTemp = null;

            GetArrayByBlockList(tlvBinPackage, out binTemp);
            return binTemp;
        }

        /// <summary>
        /// 一页数据
        /// </summary>
      public bool GetArrayByBlockList(List<PackageRequestV3> blocks, out byte[] binArray)
        {
            if (blocks == null || blocks.Count < 1)
            {

                binArray = null;
                return false;
            }
        
         // Fixed value stored in bytes 10-11 of every page; 1001 is written as E9 03.
         ushort  seqId=1001;
            using (MemoryStream ms = new MemoryStream())
            {
                //头部
                byte[] HeadName = Encoding.ASCII.GetBytes("RCCB");
                ms.Write(HeadName, 0, HeadName.Length);

                // Seeking past the end leaves bytes 4-63 zero once the first block is written,
                // which reserves room for the header fields patched below.
                ms.Seek(64, SeekOrigin.Begin);

                for (int i = 0; i < blocks.Count; i++)
                {
                    byte[] blockDatas = GetOneBlockData(blocks[i]);
                    ms.Write(blockDatas, 0, blockDatas.Length);
                }
                binArray = ms.ToArray();

                // The length includes the 64-byte header; for example, one block with 10 data
                // bytes gives 64 + 42 = 106.
                int length = binArray.Length;
                binArray[4] = (byte)(length);
                binArray[5] = (byte)(length >> 8);
                binArray[6] = (byte)(length >> 0x10);
                binArray[7] = (byte)(length >> 0x18);
                // The checksum covers only the block area, not the header that stores it.
                ushort crc = CaculateCRC(binArray, 64, length - 64, 0x5555);
               
                binArray[8] = (byte)(crc);
                binArray[9] = (byte)(crc >> 8);
                binArray[10] = (byte)(seqId);
                binArray[11] = (byte)(seqId >> 8);
            }
         
            return true;
        }


        /// <summary>
        /// 单块数据
        /// </summary>
        private static byte[] GetOneBlockData(PackageRequestV3 block)
        {
            // A 10-byte DataThree gives 42, stored as 2A 00 00 00; header bytes 20-31 stay zero.
            int blockLength = block.DataThree.Length + 32;
            int mode = 1;
            int dataLength = block.DataThree.Length;
            int sleepTime = block.SleepTime;
            byte[] array = new byte[blockLength];
            array[0] = (byte)(blockLength);
            array[1] = (byte)(blockLength >> 8);
            array[2] = (byte)(blockLength >> 0x10);
            array[3] = (byte)(blockLength >> 0x18);
            array[4] = (byte)(mode);
            array[5] = (byte)(mode >> 8);
            array[6] = (byte)(block.ScanboardAddr);
            array[7] = (byte)(block.ScanboardAddr >> 8);
            array[8] = (byte)(block.ScanboardAddr >> 0x10);
            array[9] = (byte)(block.ScanboardAddr >> 0x18);
            array[10] = (byte)(dataLength);
            array[11] = (byte)(dataLength >> 8);
            array[12] = (byte)(dataLength >> 0x10);
            array[13] = (byte)(dataLength >> 0x18);
            array[14] = (byte)(sleepTime);
            array[15] = (byte)(sleepTime >> 8);
            array[0x10] = (byte)(block.Timeout);
            array[0x11] = (byte)(block.Timeout >> 8);
            // A positive AfterTimeout sets bit 0x80 of the high byte as a flag, so only 15 bits of
            // the value survive; 300 (0x012C) is stored as 2C 81, while zero or a negative value
            // leaves both bytes zero.
            if (block.AfterTimeout > 0)
            {
                array[0x12] = (byte)(block.AfterTimeout);
                array[0x13] = (byte)((block.AfterTimeout >> 8) | 0x80);
            }
            else
            {
                array[0x12] = 0;
                array[0x13] = 0;
            }


            Array.Copy(block.DataThree, 0, array, 32, dataLength);

            return array;
        }


        /// <summary>
        /// 专用
        /// </summary>
        public static ushort CaculateCRC(byte[] array, int offset, int count, ushort extenal)
        {
            // Sums the bytes with 16-bit wraparound and then adds extenal; a range running past
            // the array returns 0 without adding extenal.
            ushort CRC = 0;
            if (offset + count > array.Length)
                return CRC;

            for (int i = 0; i < count; i++)
            {
                CRC += array[offset + i];
            }
            CRC += extenal;
            return CRC;
        }
    }
}
