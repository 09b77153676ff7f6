namespace QUAREFEN.Common.Tool.Properties;

[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
public class Resources {

    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal Resources() {
    }

    /// <summary>
    ///   返回此类使用的缓存的 ResourceManager 实例。
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("QUAREFEN.Common.Tool.Properties.Resources", typeof(Resources).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }

    /// <summary>
    ///   使用此强类型资源类，为所有资源查找
    ///   重写当前线程的 CurrentUICulture 属性。
    /// </summary>
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public static global::System.Globalization.CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }

    /// <summary>
    ///   查找类似 下载完成,并且正在覆盖原始文件。
    ///请不要退出更新程序 的本地化字符串。
    /// </summary>
    public static string DownloadCompleteText {
        get {
            return ResourceManager.GetString("DownloadCompleteText", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 正在下载,请耐心等待。 的本地化字符串。
    /// </summary>
    public static string Downloading {
        get {
            return ResourceManager.GetString("Downloading", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 获取登录验证超时! 的本地化字符串。
    /// </summary>
    public static string FetchTokenError {
        get {
            return ResourceManager.GetString("FetchTokenError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 登录时异常！ 的本地化字符串。
    /// </summary>
    public static string LoginError {
        get {
            return ResourceManager.GetString("LoginError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 远程服务器未响应,请稍后再试！ 的本地化字符串。
    /// </summary>
    public static string NetConnectionError {
        get {
            return ResourceManager.GetString("NetConnectionError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 传输文本编码异常！ 的本地化字符串。
    /// </summary>
    public static string NetDataError {
        get {
            return ResourceManager.GetString("NetDataError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 网络链接错误,请检查网络 的本地化字符串。
    /// </summary>
    public static string NetrequestError {
        get {
            return ResourceManager.GetString("NetrequestError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 网络链接错误！ 的本地化字符串。
    /// </summary>
    public static string NetworkDisconnected {
        get {
            return ResourceManager.GetString("NetworkDisconnected", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 无数据,请联系客服 的本地化字符串。
    /// </summary>
    public static string NoDataText {
        get {
            return ResourceManager.GetString("NoDataText", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 没有获取到下载链接,请联系客服 的本地化字符串。
    /// </summary>
    public static string NoInstallerDataText {
        get {
            return ResourceManager.GetString("NoInstallerDataText", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 目标路径比系统最大路径长度还长 的本地化字符串。
    /// </summary>
    public static string PathTooLongError {
        get {
            return ResourceManager.GetString("PathTooLongError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 请求超时！ 的本地化字符串。
    /// </summary>
    public static string TimedoutError {
        get {
            return ResourceManager.GetString("TimedoutError", resourceCulture);
        }
    }

    /// <summary>
    ///   查找类似 访问被拒绝！ 的本地化字符串。
    /// </summary>
    public static string UnauthorizedAccessError {
        get {
            return ResourceManager.GetString("UnauthorizedAccessError", resourceCulture);
        }
    }
}
