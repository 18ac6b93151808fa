/*
 * Drives the UServer accessor, which reaches the controller by IP address. Plain SendData writes
 * each selected card, and broadcast reaches every card. A list of equipment names the targets; the
 * fourth argument or port mode widens the write to cards outside it. SendBinData puts each block
 * for the whole controller.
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
    public class DataAccessorUServerTests
    {
        private readonly DataAccessorUServer userver = DataAccessorUServer.Instance;

        [Fact]
        public void SendData_WritesEachSelectedCard_OrBroadcasts()
        {
            Select(Card(0), Card(1));
            uint address = NewAddress();

            // Card(1) reads the bytes and the unselected Card(5) does not, so the write went to
            // the selected cards only.
            Assert.Equal(PackageResult.Ok, userver.SendData(Package(address, 1, 2)));
            PackageReadResult read = userver.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 2 });
            Assert.Equal(PackageResult.Ok, read.State);
            Assert.Equal(new byte[] { 1, 2 }, read.Data);
            Assert.Equal(new byte[] { 1, 2 }, Read(userver, Card(1), address, 2));
            Assert.Null(Read(userver, Card(5), address, 2));

            // Only the flag changes, not the selection, yet the unselected Card(5) now reads the
            // byte.
            SelectedEquipmentManager.Instance.IsBroadcast = true;
            address = NewAddress();
            Assert.Equal(PackageResult.Ok, userver.SendData(Package(address, 3)));
            Assert.Equal(new byte[] { 3 }, Read(userver, Card(5), address, 1));
        }

        [Fact]
        public void SendData_ToAList_OrInPortMode()
        {
            // The empty selection shows the list alone picks Card(2).
            Select();
            uint address = NewAddress();

            Assert.Equal(PackageResult.Ok, userver.SendData(Package(address, 4), false, new List<AbstractEquipment> { Card(2) }));
            Assert.Equal(new byte[] { 4 }, Read(userver, Card(2), address, 1));
            Assert.Null(Read(userver, Card(3), address, 1));

            // Same address again; the fourth argument true lets the byte reach Card(3), outside
            // the list.
            Assert.Equal(PackageResult.Ok, userver.SendData(Package(address, 5), false, new List<AbstractEquipment> { Card(2) }, true));
            Assert.Equal(new byte[] { 5 }, Read(userver, Card(3), address, 1));

            // In port mode even Card(7, 2), with another output and sub-card, reads a byte sent
            // with only Card(2) listed.
            SelectedEquipmentManager.Instance.IsPortMode = true;
            address = NewAddress();
            Assert.Equal(PackageResult.Ok, userver.SendData(Package(address, 6), false, new List<AbstractEquipment> { Card(2) }));
            Assert.Equal(new byte[] { 6 }, Read(userver, Card(7, 2), address, 1));
        }

        [Fact]
        public void SendBinData_PutsEachBlock()
        {
            Select(Card(0));
            uint address = NewAddress();

            // Only Card(0) is selected, yet the unselected Card(4) reads both blocks.
            Assert.Equal(PackageResult.Ok, userver.SendBinData(new List<PackageRequestV3> { Package(address, 1), Package(address + 1, 2, 3) }.ToBinPackage()));

            Assert.Equal(new byte[] { 1 }, Read(userver, Card(4), address, 1));
            Assert.Equal(new byte[] { 2, 3 }, Read(userver, Card(4), address + 1, 2));
        }
    }
}
