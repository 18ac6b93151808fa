using Common.Params;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.EquipmentSearch;
using System.Collections.Generic;
using ThirdGenProtocolLib;
using Xunit;

// The accessors and the selection are shared singletons.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ThirdGenProtocolLib.Tests
{
    /// <summary>
    /// Plays the caller: selects cards of one controller; each test writes to addresses of its own.
    /// </summary>
    internal static class Selection
    {
        /// <summary>
        /// Static and shared across tests, which run one at a time; reads match the exact address,
        /// so each test's writes stay apart.
        /// </summary>
        private static uint nextAddress = 0x10000;

        /// <summary>
        /// Scan index is fixed at 3 and sender at 0, so cards differ only by output and sub-card;
        /// e.g. Card(2, 3) has Id 3, output 2 and sub-card 3.
        /// </summary>
        public static MxControllerEquipment Card(uint outputId, int subCard = 0)
        {
            return new MxControllerEquipment { Id = outputId + 1, IpAddress = "127.0.0.1", ControllerCustomName = "Controller-1", SenderIndex = 0, OutputId = outputId, Index = 3, CabinetInfo = new CabinetInfo { OutputCardID = subCard } };
        }

        public static void Select(params AbstractEquipment[] equipments)
        {
            SelectedEquipmentManager manager = SelectedEquipmentManager.Instance;
            // Copies the given cards into a new list, then resets each mode flag and the
            // cabinet-tool flag so a previous test's settings can't leak in.
            manager.SelectedEquipmentList = new List<AbstractEquipment>(equipments);
            manager.SelectedEquipmentConnectionMode = EquipmentConnectionMode.Devolop;
            manager.IsPortMode = false;
            manager.IsBroadcast = false;
            manager.IsSingleCardBoardCast = false;
            manager.SelectPorts = new List<uint>();
            ConstValue.Instance.IsCabinetTool = false;
        }

        public static uint NewAddress()
        {
            // Steps by 0x10: the first call gives 0x10010, the next 0x10020, leaving address + 1
            // free for tests that write two blocks.
            return nextAddress += 0x10;
        }

        public static PackageRequestV3 Package(uint address, params byte[] data)
        {
            return new PackageRequestV3 { ScanboardAddr = address, DataThree = data };
        }

        /// <summary>
        /// What one card gives back at an address, or null
        /// </summary>
        public static byte[] Read(IDataAccessor accessor, AbstractEquipment card, uint address, int length)
        {
            // Passes false and the one card, so the read targets that card instead of the
            // selection.
            return accessor.ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = length }, false, card).Data;
        }
    }
}
