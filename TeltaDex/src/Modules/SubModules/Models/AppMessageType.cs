namespace TeltaDex.Modules.SubModules.Models
{
    /// <summary>
    /// 消息图标的类型
    /// </summary>
    public enum AppMessageType
    {
        /// <summary>
        /// 关机图标
        /// </summary>
        CloseMessage
    }
}
