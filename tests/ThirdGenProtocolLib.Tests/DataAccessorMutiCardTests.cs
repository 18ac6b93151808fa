/*
 * Drives the multi-card accessor, whose writes can reach single sub-cards; cards here differ by
 * output and sub-card on one controller. Plain SendData writes only the selected cards. Broadcast
 * reaches every output and sub-card unless limited to one sub-card. A list of equipment, or port
 * mode, puts a bin page that covers every card of the controller, and SendBinData puts each block.
 */
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using System.Collections.Generic;
using ThirdGenProtocolLib.Common;
using Xunit;
using static ThirdGenProtocolLib.Tests.Selection;

namespace ThirdGenProtocolLib.Tests
{
    public class DataAccessorMutiCardTests
    {
        private readonly DataAccessorMutiCard muti = DataAccessorMutiCard.Instance;

        [Fact]
        public void SendData_WritesEachSelectedCard_AndReadsItBack()
        {
            // Both selected cards use sub-card 1; Card(1, 2) and Card(5, 1) are the unselected
            // neighbours checked below.
            Select(Card(0, 1), Card(1, 1));
            uint address = NewAddress();

            Assert.Equal(PackageResult.Ok, muti.SendData(Package(address, 1, 2, 3)));

            PackageReadResult read = muti.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 3 });
            Assert.Equal(PackageResult.Ok, read.State);
            Assert.Equal(new byte[] { 1, 2, 3 }, read.Data);
            Assert.Equal(new byte[] { 1, 2, 3 }, Read(muti, Card(1, 1), address, 3));
            // Same output but another sub-card stays empty, since the write targeted sub-card 1
            // only.
            Assert.Null(Read(muti, Card(1, 2), address, 3));
            Assert.Null(Read(muti, Card(5, 1), address, 3));
        }

        [Fact]
        public void SendData_Broadcast_ReachesEverySubCard_UnlessSingleCard()
        {
            Select(Card(0, 1));
            SelectedEquipmentManager.Instance.IsBroadcast = true;
            uint address = NewAddress();

            // Broadcast reaches Card(5, 2), another output and another sub-card than the one
            // selected.
            Assert.Equal(PackageResult.Ok, muti.SendData(Package(address, 4)));
            Assert.Equal(new byte[] { 4 }, Read(muti, Card(5, 2), address, 1));

            // With the single-card limit the broadcast still spans outputs but keeps the selected
            // sub-card 1, so Card(5, 2) stays empty.
            SelectedEquipmentManager.Instance.IsSingleCardBoardCast = true;
            address = NewAddress();
            Assert.Equal(PackageResult.Ok, muti.SendData(Package(address, 5)));
            Assert.Equal(new byte[] { 5 }, Read(muti, Card(5, 1), address, 1));
            Assert.Null(Read(muti, Card(5, 2), address, 1));
        }

        [Fact]
        public void SendData_ToAList_OrInPortMode_PutsABinPageForEveryCard()
        {
            Select(Card(0));
            uint address = NewAddress();

            // The listed Card(2, 3) is not selected, and Card(7, 4) reads the byte too: the page
            // covers every card of the controller.
            Assert.Equal(PackageResult.Ok, muti.SendData(Package(address, 6), false, new List<AbstractEquipment> { Card(2, 3) }));
            Assert.Equal(new byte[] { 6 }, Read(muti, Card(7, 4), address, 1));

            Assert.Equal(PackageResult.Ok, muti.SendData(Package(address, 7), false, new List<AbstractEquipment> { Card(2, 3) }, true));
            Assert.Equal(new byte[] { 7 }, Read(muti, Card(7, 4), address, 1));

            var unreachable = Card(2, 3);
            unreachable.IpAddress = "";
            // An empty IP address makes the store refuse the page, which the accessor reports as
            // ClientTimeout.
            Assert.Equal(PackageResult.ClientTimeout, muti.SendData(Package(NewAddress(), 1), false, new List<AbstractEquipment> { unreachable }));

            // sent twice, as a retry does: the caller's package keeps its data
            SelectedEquipmentManager.Instance.IsPortMode = true;
            address = NewAddress();
            PackageRequestV3 package = Package(address, 8, 9);
            Assert.Equal(PackageResult.Ok, muti.SendData(package));
            Assert.Equal(PackageResult.Ok, muti.SendData(package));
            Assert.Equal(new byte[] { 8, 9 }, package.DataThree);
            // Card(6, 2) was never selected, so in port mode too the data reaches every card of
            // the controller.
            Assert.Equal(new byte[] { 8, 9 }, Read(muti, Card(6, 2), address, 2));
        }

        [Fact]
        public void SendBinData_PutsEachBlock()
        {
            Select(Card(0), Card(1));
            uint address = NewAddress();

            // A page of two blocks at address and address + 1, each put for every card of the
            // controller.
            Assert.Equal(PackageResult.Ok, muti.SendBinData(new List<PackageRequestV3> { Package(address, 1), Package(address + 1, 2, 3) }.ToBinPackage()));

            // Each block reads back at its own address with its own length, so the blocks don't
            // overwrite each other.
            Assert.Equal(new byte[] { 1 }, Read(muti, Card(1), address, 1));
            Assert.Equal(new byte[] { 2, 3 }, Read(muti, Card(1), address + 1, 2));
        }
    }
}
