/*
 * Holds a cabinet's plug-in sub-card number and lists the connection modes that
 * SelectedEquipmentManager can store.
 */
namespace SI.ControllerMode
{
    public class CabinetInfo
    {
        /// <summary>
        /// 插卡式子卡号
        /// </summary>
        public int OutputCardID { get; set; }
    }
}

namespace SI.ControllerMode.EquipmentSearch
{
    public enum EquipmentConnectionMode
    {
        USB,
        Serial,
        Devolop,
        DetectionSoftware
    }
}
