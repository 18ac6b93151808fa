/*
 * Runs the same mistake checks against each of the three accessors. With nothing selected, every
 * send and read must give NoSelectedEquipment. With one card selected, three things must fail
 * without storing anything: a zero-length read, a read of an address never written, and a page
 * with a broken checksum. Each test starts with Select, so flags left by other tests don't carry
 * over.
 */
using ProtocalLibComomon;
using System.Collections.Generic;
using ThirdGenProtocol;
using ThirdGenProtocolLib.Common;
using Xunit;
using static ThirdGenProtocolLib.Tests.Selection;

namespace ThirdGenProtocolLib.Tests
{
    /// <summary>
    /// The caller's harmless mistakes, which every accessor checks (Mars names the same outcomes
    /// OPERATION_EROOR, PACKAGE_EROOR and TIMEOUT).
    /// </summary>
    public class AccessorMistakeTests
    {
        /// <summary>
        /// Feeds each theory one singleton accessor, so every case runs three times against the
        /// same shared selection.
        /// </summary>
        public static IEnumerable<object[]> Accessors()
        {
            yield return new object[] { DataAccessorMars.Instance };
            yield return new object[] { DataAccessorMutiCard.Instance };
            yield return new object[] { DataAccessorUServer.Instance };
        }

        [Theory]
        [MemberData(nameof(Accessors))]
        public void NothingSelected_GivesNoSelectedEquipment(IDataAccessor accessor)
        {
            // With no cards selected, the overloads given false and a null list are expected to
            // fail the same way as the plain ones.
            Select();
            uint address = NewAddress();

            Assert.Equal(PackageResult.NoSelectedEquipment, accessor.SendData(Package(address, 1)));
            Assert.Equal(PackageResult.NoSelectedEquipment, accessor.SendData(Package(address, 1), false, null));
            Assert.Equal(PackageResult.NoSelectedEquipment, accessor.SendBinData(new List<PackageRequestV3> { Package(address, 1) }.ToBinPackage()));
            Assert.Equal(PackageResult.NoSelectedEquipment, accessor.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 1 }).State);
            Assert.Equal(PackageResult.NoSelectedEquipment, accessor.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 1 }, false, null).State);
        }

        [Theory]
        [MemberData(nameof(Accessors))]
        public void BadReadsAndPages_GiveParameterErrorOrClientTimeout(IDataAccessor accessor)
        {
            Select(Card(0));
            uint address = NewAddress();

            // A zero length is a parameter error. A length of 1 at a fresh address is different:
            // no stored write matches it, so the read gives ClientTimeout with null Data.
            Assert.Equal(PackageResult.ParameterError, accessor.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 0 }).State);
            PackageReadResult read = accessor.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 1 });
            Assert.Equal(PackageResult.ClientTimeout, read.State);
            Assert.Null(read.Data);

            PackageRequestV3 page = new List<PackageRequestV3> { Package(address, 1) }.ToBinPackage();
            // Byte 8 is the low byte of the page checksum, so flipping it makes the blocks' byte
            // sum disagree with it; the page is expected to be refused and nothing stored at the
            // address.
            page.DataThree[8] ^= 0xFF;
            Assert.Equal(PackageResult.ClientTimeout, accessor.SendBinData(page));
            Assert.Null(Read(accessor, Card(0), address, 1));
        }
    }
}
