// 替身：MDT.Tools.Wpf.AutoUpdater 更新库的替代：本地更新配置 AutoUpdater.config、远程更新清单与下载信息
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace MDT.Tools.Wpf.AutoUpdater
{
    public class ConstFile
    {
        public const string FILENAME = "AutoUpdater.config";
    }

    /// <summary>ServerUrl 的含义：Text 为一个网址，其文本每行一个远程清单网址；String 为清单网址本身（每行一个）</summary>
    public enum CheckType
    {
        Text,
        String
    }

    public enum Result
    {
        Update = 1,
        Force = 3
    }

    public class Config
    {
        public bool Enabled;
        public string ServerUrl = string.Empty;
        public CheckType Type;
        public string Version;
        public List<LocalFile> UpdateFileList = new List<LocalFile>();

        public static Config LoadConfig(string file)
        {
            Config config = null;
            try
            {
                using (var reader = new StreamReader(file))
                {
                    config = new XmlSerializer(typeof(Config)).Deserialize(reader) as Config;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return config ?? new Config();
        }

        public void SaveConfig(string file)
        {
            using (var writer = new StreamWriter(file))
            {
                new XmlSerializer(typeof(Config)).Serialize(writer, this);
            }
        }
    }

    public class LocalFile
    {
        [XmlAttribute("path")]
        public string Path;
        [XmlAttribute("lastver")]
        public string LastVer;
        [XmlAttribute("size")]
        public int Size;
        [XmlAttribute("md5")]
        public string MD5;

        public LocalFile()
        {
        }

        public LocalFile(string path, string lastVer, int size, string md5)
        {
            Path = path;
            LastVer = lastVer;
            Size = size;
            MD5 = md5;
        }
    }

    public class RemoteFile
    {
        public string Path;
        public string Url;
        public string LastVer;
        public int Size;
        public string MD5;
        public bool NeedRestart;
    }

    /// <summary>
    /// 远程更新清单：&lt;updateFiles&gt;&lt;MinimumRequiredVersion&gt;版本&lt;/MinimumRequiredVersion&gt;
    /// &lt;file path="" url="" lastver="" size="" md5="" needRestart="true|false"/&gt;...&lt;/updateFiles&gt;
    /// </summary>
    public class RemoteConfig
    {
        public string MinimumRequiredVersion;
        public Dictionary<string, RemoteFile> RemoteFiles = new Dictionary<string, RemoteFile>();

        public RemoteConfig(XmlDocument document)
        {
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                if (node.Name == "MinimumRequiredVersion")
                {
                    MinimumRequiredVersion = node.InnerText;
                }
                else if (node.Name == "file")
                {
                    var file = new RemoteFile
                    {
                        Path = node.Attributes["path"].Value,
                        Url = node.Attributes["url"].Value,
                        LastVer = node.Attributes["lastver"].Value,
                        Size = int.Parse(node.Attributes["size"].Value),
                        MD5 = node.Attributes["md5"].Value,
                        NeedRestart = "true".Equals(node.Attributes["needRestart"]?.Value, StringComparison.OrdinalIgnoreCase)
                    };
                    RemoteFiles[file.Path + "_" + file.MD5] = file;
                }
            }
        }
    }

    public class DownloadFileInfo
    {
        public string FileName { get; }

        public DownloadFileInfo(string url, string fileName, string lastVer, int size)
        {
            FileName = fileName;
        }
    }

    /// <summary>下载文本的客户端，交给 .NET 自带的 WebClient</summary>
    public class HttpWebClient : WebClient
    {
    }

    /// <summary>更新程序本身（MDT.Tools.AutoUpdater.exe）不属于本项目，这里只有 ClientUpdate 创建的实例</summary>
    public class AutoUpdater
    {
    }
}
