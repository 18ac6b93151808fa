/*
 * Writes debug-level trace entries describing which receiving cards an operation targets and what
 * it returned. Each public method formats its input into one string and passes it with a caption
 * to Write. Write wraps the caption and string in a MsgInfo for LogHelper.
 */
using Common.Log;
using Nova.SampleFrameWork.Common;
using ProtocalLibComomon;
using SI.ControllerMode.Equipment;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DeviceLogHelper
{
    /// <summary>
    /// 记录下发到哪些设备，以及返回的结果
    /// </summary>
    public static class DeviceLog
    {
        public static void LogDevices(bool isPublicDevice, List<AbstractEquipment> listEquipment)
        {
            // When isPublicDevice is true the listEquipment argument is ignored, and the global
            // selection is logged instead.
            List<AbstractEquipment> equipments = isPublicDevice ? SelectedEquipmentManager.Instance.SelectedEquipmentList : listEquipment;
            // A null or empty list logs the fixed no-device text, and null entries print as "null"
            // instead of throwing.
            string content = equipments == null || equipments.Count == 0
                ? "无设备"
                : string.Join("; ", equipments.Select(e => e == null ? "null" : string.Format("{0}({1}) sender {2} output {3} index {4}", e.ControllerCustomName, e.IpAddress, e.SenderIndex, e.OutputId, e.Index)));
            Write("设备", content);
        }

        public static void LogDevice(bool isPublicDevice, AbstractEquipment equipment)
        {
            // Wraps the card in a one-element list, so a null card with isPublicDevice false logs
            // "null".
            LogDevices(isPublicDevice, new List<AbstractEquipment> { equipment });
        }

        public static void LogResult(PackageResult result)
        {
            Write("结果", result.ToString());
        }

        public static void LogResult(PackageReadResult result)
        {
            // Logs the state followed by dash-separated hex, such as "Ok 01-02-03"; null Data logs
            // only the state.
            Write("结果", result.State + (result.Data == null ? "" : " " + BitConverter.ToString(result.Data)));
        }

        public static void LogResult(bool result)
        {
            Write("结果", result.ToString());
        }

        private static void Write(string caption, string content)
        {
            LogHelper.WriteLog(new MsgInfo { Caption = caption, Content = content, ErrLevel = ErrLevel.Debug });
        }
    }
}
