using System.Text;

namespace QUAREFEN.Common.Tool;
/// <summary>
/// 配置文件操作类
/// </summary>
public class ConfigSet
{
    /// <summary>
    /// 配置文件路径
    /// </summary>
    private string configFilePath;

    /// <summary>
    /// 配置项名字
    /// </summary>
    private List<string> configName = new List<string>();

    /// <summary>
    /// 配置项值
    /// </summary>
    private List<string> configValue = new List<string>();

    /// <summary>
    /// 构造方法   isRead参数用来标识是否读取配置文件中的配置信息 -->true:读取 false:不读取
    /// </summary>
    public ConfigSet(string configFilePath, bool isRead)
    {
        // Entries are loaded only when the file exists and isRead is true; otherwise the instance
        // starts with no entries.
        this.configFilePath = configFilePath;
        if (File.Exists(this.configFilePath) && isRead)
        {
            ReadConfig();
        }
    }

    /// <summary>
    /// 构造方法
    /// </summary>
    public ConfigSet(string configFilePath)
    {
        // This constructor never reads the file, so only values added through SetConfigValue are
        // written out later.
        this.configFilePath = configFilePath;
    }

    /// <summary>
    /// 设置配置项信息 如果当前配置项已存在则变更 否则添加
    /// </summary>
    /// <param name="cName">配置项名字</param>
    /// <param name="cValue">配置项值</param>
    public void SetConfigValue(string cName, string cValue)
    {
        bool isExist = false;
        if (configName.Count != 0)
        {
            for (int i = 0; i < configName.Count; i++)
            {
                // Stored names are compared with the lower-cased argument, and every matching
                // entry is overwritten, not just the first.
                if (configName[i].Equals(cName.ToLower()))
                {
                    configValue[i] = cValue;
                    isExist = true;
                }
            }
        }
        if (!isExist)
        {
            // A new name is stored lower-cased, the form it is compared and written in.
            configName.Add(cName.ToLower());
            configValue.Add(cValue);
        }
    }

    /// <summary>
    /// 将配置内容输出到文件中  先将原来文件清空
    /// </summary>
    public bool WriteConfigToFile(ConfigFile cf)
    {
        StreamWriter writer;
        // newFile truncates the file, appendFile keeps the old content; any other value uses the
        // StreamWriter default, which truncates.
        switch (cf)
        {
            case ConfigFile.newFile:
                writer = new StreamWriter(configFilePath, false);//向临时文件添加内容
                break;
            case ConfigFile.appendFile:
                writer = new StreamWriter(configFilePath, true);//向临时文件添加内容
                break;
            default:
                writer = new StreamWriter(configFilePath);//向临时文件添加内容
                break;
        }
        try
        {
            for (int i = 0; i < configName.Count; i++)
            {
                // Each entry becomes one line of the form name:value, e.g. "port:8080".
                writer.WriteLine("{0}:{1}", configName[i].ToLower(), configValue[i]);
            }
        }
        catch
        {
            return false;
        }
        finally
        {
            // The writer is closed even when a write throws, so the file handle is released before
            // false is returned.
            writer.Close();
        }
        return true;
    }

    /// <summary>
    /// 读取配置文件内容
    /// </summary>
    private bool ReadConfig()
    {
        StreamReader reader = new StreamReader(configFilePath, Encoding.Default);
        string line;
        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            string name;
            string value;
            // Lines are split at the first ':', the form WriteConfigToFile writes; lines without
            // one are skipped.
            string[] res = line.Split(':', 2);
            if (res.Length == 2)
            {
                name = res[0].ToLower();
                // Both name and value are lower-cased when read.
                value = res[1].ToLower();
                this.configName.Add(name);
                this.configValue.Add(value);
            }
        }
        reader.Close();
        return true;
    }
}
