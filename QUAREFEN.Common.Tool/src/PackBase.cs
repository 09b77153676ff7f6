namespace QUAREFEN.Common.Tool;
/// <summary>
/// 网络数据包封装基类
/// </summary>
public abstract class PackBase
{
    /// <summary>
    /// 将此对象序列化为一个byte数组以传输
    /// </summary>
    /// <returns>传输数据</returns>
    public abstract byte[] GetBytes();

    /// <summary>
    /// 将从远端收到的二进制信息转换为此对象
    /// </summary>
    /// <param name="bytes">传输数据</param>
    public abstract void SetBytes(byte[] bytes);

    /// <summary>
    /// Protected, so only derived packet types can be created.
    /// </summary>
    protected PackBase() { }
}
