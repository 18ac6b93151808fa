/*
 * Describes a receiving card by its controller's address and custom name, the sender and output it
 * hangs from, and its scanboard index. MxControllerEquipment adds cabinet information.
 */
namespace SI.ControllerMode.Equipment
{
    /// <summary>
    /// 设备：控制器上的一张接收卡
    /// </summary>
    public abstract class AbstractEquipment
    {
        public ulong Id { get; set; }

        public string IpAddress { get; set; }

        public string ControllerCustomName { get; set; }

        /// <summary>
        /// A byte, so the sender index ranges from 0 to 255.
        /// </summary>
        public byte SenderIndex { get; set; }

        /// <summary>
        /// 输出口
        /// </summary>
        public uint OutputId { get; set; }

        /// <summary>
        /// 扫描板号
        /// </summary>
        public uint Index { get; set; }
    }

    public class MxControllerEquipment : AbstractEquipment
    {
        public CabinetInfo CabinetInfo { get; set; }
    }
}
