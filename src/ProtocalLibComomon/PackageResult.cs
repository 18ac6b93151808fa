/*
 * Defines the outcome codes for sends and reads, and pairs a read's outcome with its returned
 * bytes.
 */
namespace ProtocalLibComomon
{
    /// <summary>
    /// 数据包下发结果
    /// </summary>
    public enum PackageResult
    {
        Ok,
        ParameterError,
        NoSelectedEquipment,
        ClientTimeout,
        UnKown,

        /// <summary>
        /// The upper-case names are aliases sharing values 0 to 3, so SUCCESS equals Ok; UnKown (4)
        /// has no alias.
        /// </summary>
        SUCCESS = Ok,
        PACKAGE_EROOR = ParameterError,
        OPERATION_EROOR = NoSelectedEquipment,
        TIMEOUT = ClientTimeout
    }

    /// <summary>
    /// 数据包回读结果
    /// </summary>
    public class PackageReadResult
    {
        public PackageResult State { get; set; }

        public byte[] Data { get; set; }
    }
}
