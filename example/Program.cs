/*
 * Selects two receiving cards on outputs 0 and 1 of one controller, then runs the same sequence
 * against three accessors in turn. For each one it sends four bytes to its own address and reads
 * four bytes back from that address. It then sends a bin page built from two requests and reads
 * back the second request's bytes, printing every result. All accessor calls use the interface's
 * default arguments.
 */
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode;
using SI.ControllerMode.Equipment;
using SI.ControllerMode.EquipmentSearch;
using System;
using System.Collections.Generic;
using ThirdGenProtocol;
using ThirdGenProtocolLib;
using ThirdGenProtocolLib.Common;

namespace Example
{
    /// <summary>
    /// Plays the library's caller: selects two receiving cards of one controller, then sends, reads back
    /// and puts a bin page through each accessor (the controller is the stand-in of stubs/).
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            // Both cards share the IP and controller name and differ only in OutputId, so they are
            // two outputs of one controller; the selection is stored once on the shared singleton
            // before the loop.
            SelectedEquipmentManager.Instance.SelectedEquipmentList = new List<AbstractEquipment>
            {
                new MxControllerEquipment { Id = 1, IpAddress = "127.0.0.1", ControllerCustomName = "Controller-1", SenderIndex = 0, OutputId = 0, CabinetInfo = new CabinetInfo() },
                new MxControllerEquipment { Id = 2, IpAddress = "127.0.0.1", ControllerCustomName = "Controller-1", SenderIndex = 0, OutputId = 1, CabinetInfo = new CabinetInfo() }
            };
            SelectedEquipmentManager.Instance.SelectedEquipmentConnectionMode = EquipmentConnectionMode.Devolop;

            IDataAccessor[] accessors = { DataAccessorMars.Instance, DataAccessorMutiCard.Instance, DataAccessorUServer.Instance };
            for (int i = 0; i < accessors.Length; i++)
            {
                // Gives each accessor its own address block: i = 0, 1, 2 gives 0x1000, 0x2000,
                // 0x3000.
                uint address = 0x1000u * (uint)(i + 1);
                Console.WriteLine(accessors[i].GetType().Name);

                // The last byte is the loop index, so each accessor writes different data; for
                // example, the third writes 01-02-03-02.
                PackageResult sent = accessors[i].SendData(new PackageRequestV3 { ScanboardAddr = address, DataThree = new byte[] { 1, 2, 3, (byte)i } });
                PackageReadResult read = accessors[i].ReadData(new PackageRequestV3 { ScanboardAddr = address, Length = 4 });
                // The ?? fallback makes null Data print as nothing, because BitConverter.ToString
                // throws ArgumentNullException on null.
                Console.WriteLine("  SendData: {0}, ReadData: {1} {2}", sent, read.State, BitConverter.ToString(read.Data ?? new byte[0]));

                // The two requests sit at consecutive addresses after the block start (0x1001 and
                // 0x1002 for the first accessor) and are combined into one page.
                PackageRequestV3 page = new List<PackageRequestV3>
                {
                    new PackageRequestV3 { ScanboardAddr = address + 1, DataThree = new byte[] { 0xA1, 0xA2 } },
                    new PackageRequestV3 { ScanboardAddr = address + 2, DataThree = new byte[] { 0xB1, 0xB2, 0xB3 } }
                }.ToBinPackage();
                PackageResult put = accessors[i].SendBinData(page);
                // Reads 3 bytes at address + 2, which matches the length of the second request's
                // data (B1 B2 B3).
                read = accessors[i].ReadData(new PackageRequestV3 { ScanboardAddr = address + 2, Length = 3 });
                Console.WriteLine("  SendBinData: {0}, ReadData: {1} {2}", put, read.State, BitConverter.ToString(read.Data ?? new byte[0]));
            }
        }
    }
}
