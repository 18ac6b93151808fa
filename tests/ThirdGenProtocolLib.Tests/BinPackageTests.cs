/*
 * Checks the RCCB page that ToBinPackage builds, byte by byte. Also checks that
 * ChangeBinToPackages reads the same blocks back and gives nothing for a page whose checksum or
 * size is wrong, and that ChangeToV3Pkg copies every field of the older request. Offsets are
 * traced by hand: a 64-byte page header, then for each block a 32-byte header followed by its
 * data.
 */
using Nova.DMLayer.Common.Data;
using ProtocalLibComomon;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ThirdGenProtocol;
using ThirdGenProtocolLib.Common;
using Xunit;

namespace ThirdGenProtocolLib.Tests
{
    public class BinPackageTests
    {
        /// <summary>
        /// Reads a little-endian Int32 at offset i; e.g. bytes 04 03 02 01 give 0x01020304.
        /// </summary>
        private static int Int32At(byte[] a, int i)
        {
            return a[i] | a[i + 1] << 8 | a[i + 2] << 16 | a[i + 3] << 24;
        }

        [Fact]
        public void ToBinPackage_PacksBlocksIntoOneRccbPage()
        {
            var first = new PackageRequestV3 { ScanboardAddr = 0x01020304, DataThree = new byte[] { 0xAA, 0xBB, 0xCC }, SleepTime = 0x0102, Timeout = 0x0304, AfterTimeout = 0x0105 };
            var second = new PackageRequestV3 { ScanboardAddr = 7, DataThree = new byte[] { 0xDD } };

            byte[] page = new List<PackageRequestV3> { first, second }.ToBinPackage().DataThree;

            Assert.Equal("RCCB", Encoding.ASCII.GetString(page, 0, 4));
            // 64-byte page header plus each block's 32-byte header and data: 64 + (32 + 3) + (32 +
            // 1) = 132.
            Assert.Equal(64 + 35 + 33, page.Length);
            Assert.Equal(page.Length, Int32At(page, 4));
            // The checksum is the byte sum of everything after the page header plus 0x5555, cut to
            // 16 bits and stored little-endian at bytes 8 and 9.
            ushort checksum = (ushort)(page.Skip(64).Sum(b => b) + 0x5555);
            Assert.Equal(checksum, page[8] | page[9] << 8);
            Assert.Equal(1001, page[10] | page[11] << 8);
            Assert.All(page.Skip(12).Take(52), b => Assert.Equal(0, b));

            // first block: its 32-byte header, then its data
            Assert.Equal(35, Int32At(page, 64));
            // Within a block: its length at +0, a 16-bit value at +4, the address at +6 and the
            // data length at +10. SleepTime, Timeout and AfterTimeout follow as 16-bit
            // little-endian values from +14.
            Assert.Equal(1, page[68] | page[69] << 8);
            Assert.Equal(0x01020304, Int32At(page, 70));
            Assert.Equal(3, Int32At(page, 74));
            // SleepTime 0x0102 gives 02 01 and Timeout 0x0304 gives 04 03; AfterTimeout 0x0105 is
            // stored with its top bit set, 0x8105, hence 05 81.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x04, 0x03, 0x05, 0x81 }, page.Skip(78).Take(6));
            Assert.Equal(first.DataThree, page.Skip(96).Take(3));
            // second block follows, AfterTimeout 0 without its flag
            Assert.Equal(33, Int32At(page, 99));
            // The second block starts at 64 + 35 = 99, so its address sits at 99 + 6 = 105, its
            // AfterTimeout at 99 + 18 = 117 and its data at 99 + 32 = 131.
            Assert.Equal(7, Int32At(page, 105));
            Assert.Equal(0, page[117] | page[118]);
            Assert.Equal(0xDD, page[131]);

            // one package becomes a page of its own block, and keeps its data
            byte[] data = { 0xAA, 0xBB, 0xCC };
            var single = new PackageRequestV3 { ScanboardAddr = 0x01020304, DataThree = data, SleepTime = 0x0102, Timeout = 0x0304, AfterTimeout = 0x0105 };
            byte[] singlePage = single.ToBinPackage().DataThree;
            // Packing a single package leaves its DataThree as the very same array rather than
            // replacing it with the page.
            Assert.Same(data, single.DataThree);
            Assert.Equal("RCCB", Encoding.ASCII.GetString(singlePage, 0, 4));
            Assert.Equal(99, Int32At(singlePage, 4));
            // Its page is the header plus exactly the first block's bytes, 64 + 35 = 99.
            Assert.Equal(page.Skip(64).Take(35), singlePage.Skip(64));

            // An empty list gives a package with no page bytes at all.
            Assert.Null(new List<PackageRequestV3>().ToBinPackage().DataThree);
        }

        [Fact]
        public void ChangeBinToPackages_GivesBackEachBlock_AndNothingForABadPage()
        {
            byte[] page = new List<PackageRequestV3>
            {
                new PackageRequestV3 { ScanboardAddr = 0x8000_0010, DataThree = new byte[] { 1, 2, 3 }, SleepTime = 300, Timeout = 1500, AfterTimeout = 200 },
                new PackageRequestV3 { ScanboardAddr = 0x20, DataThree = new byte[] { 4 } }
            }.ToBinPackage().DataThree;

            // Reads the blocks back in page order; the Cast is needed because the method returns
            // IPackage items.
            List<PackageRequestV3> blocks = DataAccessorMars.Instance.ChangeBinToPackages(page).Cast<PackageRequestV3>().ToList();

            Assert.Equal(2, blocks.Count);
            // An address with its top bit set round-trips as an unsigned value, and Length is
            // filled from the data's size, 3.
            Assert.Equal(0x8000_0010u, blocks[0].ScanboardAddr);
            Assert.Equal(new byte[] { 1, 2, 3 }, blocks[0].DataThree);
            Assert.Equal(3, blocks[0].Length);
            Assert.Equal(300, blocks[0].SleepTime);
            Assert.Equal(1500, blocks[0].Timeout);
            // AfterTimeout comes back as 200, without the top-bit flag the page stores with it.
            Assert.Equal(200, blocks[0].AfterTimeout);
            Assert.Equal(0x20u, blocks[1].ScanboardAddr);
            Assert.Equal(new byte[] { 4 }, blocks[1].DataThree);
            Assert.Equal(0, blocks[1].AfterTimeout);

            // Byte 96 is the first data byte, which the checksum covers, so the whole page is
            // rejected; a 63-byte array is shorter than the page header alone.
            page[96] ^= 0xFF;
            Assert.Empty(DataAccessorMars.Instance.ChangeBinToPackages(page));
            Assert.Empty(DataAccessorMars.Instance.ChangeBinToPackages(new byte[63]));
        }

        [Fact]
        public void ChangeToV3Pkg_CopiesTheOlderRequest()
        {
            var old = new PackageRequest { DataThree = new byte[] { 9 }, ScanboardAddr = 5, Timeout = 6, AfterTimeout = 7, SleepTime = 8, PortIndex = 2, ScanBoardIndex = 4, Length = 1 };
            var v3 = new PackageRequestV3();

            v3.ChangeToV3Pkg(old);

            // Both arrays are compared item by item, so every field, including the port and card
            // indexes, must be copied.
            Assert.Equal(new object[] { old.DataThree, 5u, 6, 7, 8, 2, 4, 1 },
                new object[] { v3.DataThree, v3.ScanboardAddr, v3.Timeout, v3.AfterTimeout, v3.SleepTime, v3.PortIndex, v3.ScanBoardIndex, v3.Length });
        }
    }
}
