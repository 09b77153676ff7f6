/*
 * Holds one license entry with its branch, software, type, hash string and time terms; the expiry
 * text is turned into a date each time it is read.
 */
using System.Globalization;

namespace QUAREFEN.Common.Tool.Models;
public class AuthMsg
{
    public AuthTime? auth { get; set; }
    public string? branch { get; set; }
    public string? software { get; set; }
    public string? type { get; set; }

    /// <summary>
    /// 授权MD5码==>主要是为了防止授权时间被恶意修改
    /// </summary>
    public string? md5 { get; set; }
}

public class AuthTime
{
    /// <summary>
    /// 是否永久授权
    /// </summary>
    public string authTime { get; set; } = "";

    /// <summary>
    /// 过期时间
    /// </summary>
    public string? expireTime { get; set; }

    /// <summary>
    /// 使用次数
    /// </summary>
    public string? useingCount { get; set; }

    /// <summary>
    /// 使用时间
    /// </summary>
    public string? useingTime { get; set; }

    /// <summary>
    /// Parsed from expireTime on every read with a yyyy-MM-dd short-date pattern; null or empty
    /// text gives null, and text that does not parse throws. The setter ignores what it is given.
    /// </summary>
    public DateTime? expireTimeLong
    {
        get
        {
            if (!string.IsNullOrEmpty(expireTime))
            {
                DateTimeFormatInfo usdtf = new DateTimeFormatInfo();
                usdtf.ShortDatePattern = "yyyy-MM-dd";
                return Convert.ToDateTime(expireTime, usdtf);
            }
            else
            {
                return null;
            }
        }
        set { }
    }
}
