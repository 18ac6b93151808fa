/*
 * Declares an accessor's operations: reading back, sending a package, sending a bin page, and
 * SendDataNew, which adds a device type byte. isPublicDevice defaults to true, which DeviceLog
 * treats as using SelectedEquipmentManager's list.
 */
using SI.ControllerMode.Equipment;
using System.Collections.Generic;

namespace ProtocalLibComomon
{
    /// <summary>
    /// 数据访问器：下发数据包、下发Bin页、回读数据
    /// </summary>
    public interface IDataAccessor
    {
        /// <summary>
        /// Reads take a single card while sends take a list; clientTimeout is in milliseconds, so
        /// the default is 30000, that is 30 seconds.
        /// </summary>
        PackageReadResult ReadData(IPackage iPackage, bool isPublicDevice = true, AbstractEquipment Equipment = null, int clientTimeout = 30 * 1000);

        PackageResult SendBinData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false);

        PackageResult SendData(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false);

        PackageResult SendDataNew(IPackage iPackage, bool isPublicDevice = true, List<AbstractEquipment> listEquipment = null, bool isBroadcast = false, int clientTimeout = 30 * 1000, bool isSingleCardBoardcast = false, byte deviceType = 0x01);
    }
}
