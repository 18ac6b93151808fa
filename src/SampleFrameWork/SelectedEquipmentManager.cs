/*
 * Keeps the caller's current device selection and send options in one shared instance. Program
 * fills it in, and DeviceLog reads it when isPublicDevice is true.
 */
using SI.ControllerMode.Equipment;
using SI.ControllerMode.EquipmentSearch;
using Singleton;
using System.Collections.Generic;

namespace Nova.SampleFrameWork.Common
{
    /// <summary>
    /// 调用方当前选中的设备及下发方式
    /// </summary>
    public class SelectedEquipmentManager : AbstractService<SelectedEquipmentManager>
    {
        /// <summary>
        /// Null until a caller assigns it; DeviceLog handles that case by logging the no-device
        /// text.
        /// </summary>
        public List<AbstractEquipment> SelectedEquipmentList { get; set; }

        /// <summary>
        /// Defaults to USB, the enum's first member, until set.
        /// </summary>
        public EquipmentConnectionMode SelectedEquipmentConnectionMode { get; set; }

        /// <summary>
        /// 插卡式子卡号
        /// </summary>
        public int CardId { get; set; }

        public bool IsPortMode { get; set; }

        public bool IsBroadcast { get; set; }

        /// <summary>
        /// 单模组广播
        /// </summary>
        public bool IsSingleCardBoardCast { get; set; }

        /// <summary>
        /// 端口模式下选中的端口（输出口）
        /// </summary>
        public List<uint> SelectPorts { get; set; } = new List<uint>();
    }
}
