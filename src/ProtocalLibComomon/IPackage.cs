namespace ProtocalLibComomon
{
    /// <summary>
    /// 数据包标记接口
    /// </summary>
    public interface IPackage
    {
    }
}
