/*
 * Holds one shared flag through the singleton base; it is false until a caller sets it.
 */
using Singleton;

namespace Common.Params
{
    public class ConstValue : AbstractService<ConstValue>
    {
        /// <summary>
        /// 是否箱体工具（逐台设备下发，而非广播）
        /// </summary>
        public bool IsCabinetTool { get; set; }
    }
}
