using Common.Params;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using System.Collections.Generic;
using ThirdGenProtocol;
using ThirdGenProtocolLib.Common;
using Xunit;
using static ThirdGenProtocolLib.Tests.Selection;

namespace ThirdGenProtocolLib.Tests
{
    public class DataAccessorMarsTests
    {
        private readonly DataAccessorMars mars = DataAccessorMars.Instance;

        [Fact]
        public void SendData_BroadcastsUnlessCabinetTool_ThenWritesEachSelectedCard()
        {
            Select(Card(0), Card(1));
            uint address = NewAddress();

            // Card(5) is not selected, yet it reads the bytes: without the cabinet-tool flag the
            // write reaches every card.
            Assert.Equal(PackageResult.SUCCESS, mars.SendData(Package(address, 1, 2, 3)));
            Assert.Equal(new byte[] { 1, 2, 3 }, Read(mars, Card(5), address, 3));
            // Reading the selection gives the first 2 of the 3 stored bytes, as Length asks.
            PackageReadResult read = mars.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 2 });
            Assert.Equal(PackageResult.SUCCESS, read.State);
            Assert.Equal(new byte[] { 1, 2 }, read.Data);

            // Set after Select, which clears it; now each selected card is written, and the
            // unselected Card(5) gets nothing at the fresh address.
            ConstValue.Instance.IsCabinetTool = true;
            address = NewAddress();
            Assert.Equal(PackageResult.SUCCESS, mars.SendData(Package(address, 4)));
            Assert.Equal(new byte[] { 4 }, Read(mars, Card(0), address, 1));
            Assert.Equal(new byte[] { 4 }, Read(mars, Card(1), address, 1));
            Assert.Null(Read(mars, Card(5), address, 1));

            var unreachable = Card(2);
            // An empty controller name makes the store refuse that card's write, so one
            // unreachable card turns the whole send into TIMEOUT.
            unreachable.ControllerCustomName = "";
            Select(Card(0), unreachable);
            // Set again because Select just cleared it.
            ConstValue.Instance.IsCabinetTool = true;
            Assert.Equal(PackageResult.TIMEOUT, mars.SendData(Package(NewAddress(), 4)));

            // IsCabinetTool is still on and the nameless card still selected, yet with broadcast
            // the write succeeds and reaches Card(5).
            SelectedEquipmentManager.Instance.IsBroadcast = true;
            address = NewAddress();
            Assert.Equal(PackageResult.SUCCESS, mars.SendData(Package(address, 5)));
            Assert.Equal(new byte[] { 5 }, Read(mars, Card(5), address, 1));
        }

        [Fact]
        public void SendData_ToAList_WritesEachOfItsCardsForTheCabinetTool()
        {
            // Nothing is selected; the list argument alone names the target.
            Select();
            ConstValue.Instance.IsCabinetTool = true;
            uint address = NewAddress();

            Assert.Equal(PackageResult.SUCCESS, mars.SendData(Package(address, 6), false, new List<AbstractEquipment> { Card(3) }));
            // Card(4) is on the same controller but not in the list, so it stays empty.
            Assert.Equal(new byte[] { 6 }, Read(mars, Card(3), address, 1));
            Assert.Null(Read(mars, Card(4), address, 1));

            // Same address again: with the fourth argument true the write also reaches Card(4),
            // which the list leaves out.
            Assert.Equal(PackageResult.SUCCESS, mars.SendData(Package(address, 7), false, new List<AbstractEquipment> { Card(3) }, true));
            Assert.Equal(new byte[] { 7 }, Read(mars, Card(4), address, 1));
        }

        [Fact]
        public void SendDataNew_WithADeviceType_WritesEachSelectedCard()
        {
            Select(Card(0), Card(1));
            uint address = NewAddress();

            // Plain SendData would broadcast here, since the cabinet-tool flag is off; SendDataNew
            // with a device type still writes only Card(0) and Card(1).
            Assert.Equal(PackageResult.SUCCESS, mars.SendDataNew(Package(address, 8, 9), deviceType: 2));

            Assert.Equal(new byte[] { 8, 9 }, Read(mars, Card(0), address, 2));
            Assert.Equal(new byte[] { 8, 9 }, Read(mars, Card(1), address, 2));
            Assert.Null(Read(mars, Card(5), address, 2));
        }

        [Fact]
        public void SendBinData_SendsEachBlock_InPortModeToTheSelectedPortsOnly()
        {
            Select(Card(0), Card(1));
            uint address = NewAddress();
            // Two blocks at neighbouring addresses; NewAddress's step of 0x10 keeps address + 1
            // clear of other tests.
            var blocks = new List<PackageRequestV3> { Package(address, 1), Package(address + 1, 2, 3) };

            Assert.Equal(PackageResult.SUCCESS, mars.SendBinData(blocks.ToBinPackage()));
            // Each block lands at its own address, even on the unselected Card(5).
            Assert.Equal(new byte[] { 1 }, Read(mars, Card(5), address, 1));
            Assert.Equal(new byte[] { 2, 3 }, Read(mars, Card(5), address + 1, 2));

            // Port mode with port 1 only: blocks go to that port and not to the other selected
            // card's port 0.
            SelectedEquipmentManager.Instance.IsPortMode = true;
            SelectedEquipmentManager.Instance.SelectPorts = new List<uint> { 1 };
            address = NewAddress();
            // Index 9 differs from the selected cards' 3, so a hit here shows the port write
            // covers every scan index.
            var card = Card(1);
            card.Index = 9;

            Assert.Equal(PackageResult.SUCCESS, mars.SendBinData(new List<PackageRequestV3> { Package(address, 4) }.ToBinPackage()));
            Assert.Equal(new byte[] { 4 }, Read(mars, card, address, 1));
            Assert.Null(Read(mars, Card(0), address, 1));
        }
    }
}
