/*
 * Holds a file-type list pairing each file path with a type string, plus a server URL and an
 * integer type. The local copy is read and written with XmlSerializer, which uses the property
 * names ServerUrl, UpdateFileList and Type. A remote copy is built from a loaded XmlDocument,
 * whose constructor reads the list from a filedetaillist element instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace RALMETEC.Frame.Update
{
    public class FileDetail
    {
        private string serverUrl = string.Empty;

        public string ServerUrl
        {
            get { return serverUrl; }
            set { serverUrl = value; }
        }
        private FileDetailList updateFileList = new FileDetailList();

        public FileDetailList UpdateFileList
        {
            get { return updateFileList; }
            set { updateFileList = value; }
        }

        /// <summary>
        /// 类型
        /// </summary>
        int type = 0;

        public int Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Needed by XmlSerializer and used as the fallback in LoadConfig.
        /// </summary>
        public FileDetail()
        {

        }
        public FileDetail(XmlDocument document)
        {
            // A document without a root element yields an empty instance. Child names are
            // lower-cased, so "ServerUrl" and "serverurl" both match; unknown children are
            // ignored, and a repeated child overwrites or extends the earlier result.
            XmlNode rootNode = document.DocumentElement;
            if (rootNode != null)
            {
                XmlNodeList nodes = rootNode.ChildNodes;
                foreach (XmlNode node in nodes)
                {
                    string name = node.Name.ToLower();
                    switch (name)
                    {
                        case "type":
                            // A non-numeric value sets type to 0, since TryParse always assigns
                            // its out argument.
                            int.TryParse(node.InnerText, out type);
                            break;
                        case "serverurl":
                            serverUrl = node.InnerText;
                            break;
                        case "filedetaillist":
                            foreach (XmlNode fileNode in node.ChildNodes)
                            {
                                try
                                {
                                    // Text and comment nodes have null Attributes and are skipped;
                                    // a missing path or filetype attribute makes the indexer
                                    // return null, so .Value throws and only that entry is dropped
                                    // after its message is printed.
                                    if (fileNode.Attributes != null)
                                    {
                                        String path = fileNode.Attributes["path"].Value;
                                        String filetype = fileNode.Attributes["filetype"].Value;
                                        // Paths stay unique: a later entry whose path is already
                                        // listed is ignored and the first filetype kept, e.g.
                                        // a.dll/SYSTEM then a.dll/X keeps SYSTEM.
                                        if (updateFileList.Count > 0)
                                        {
                                            bool bFind = false;
                                            foreach (LocalFileParam file in updateFileList)
                                            {
                                                if ((file.Path ?? "").Equals(path))
                                                {
                                                    bFind = true;
                                                    break;
                                                }
                                            }
                                            if (!bFind)
                                            {
                                                updateFileList.Add(new LocalFileParam(path, filetype));
                                            }
                                        }
                                        else
                                        {
                                            updateFileList.Add(new LocalFileParam(path, filetype));
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e.Message);
                                }
                            }
                            break;
                    }
                }
            }
        }

        public static FileDetail LoadConfig(String file)
        {
            // Any read or deserialization failure is printed and replaced by an empty instance, so
            // callers never get null.
            FileDetail config = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FileDetail));
                using StreamReader reader = new StreamReader(file);
                config = serializer.Deserialize(reader) as FileDetail;
                reader.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            if (config == null)
            {
                config = new FileDetail();
            }
            return config;
        }

        public void SaveConfig(String file)
        {
            // Overwrites the file; exceptions are not caught here and reach the caller.
            XmlSerializer serializer = new XmlSerializer(typeof(FileDetail));
            using StreamWriter write = new StreamWriter(file);
            serializer.Serialize(write, this);
            write.Close();
        }
    }

    /// <summary>
    /// 本地文件类型参数列表，是需要更新的文件，LocalFileList的文件节点参数
    /// </summary>
    public class LocalFileParam
    {

        string path = "";
        /// <summary>
        /// Serialized as XML attributes named path and filetype on each list item.
        /// </summary>
        [XmlAttribute("path")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        string filetype = "";
        [XmlAttribute("filetype")]
        public string Filetype
        {
            get { return filetype; }
            set { filetype = value; }
        }

        /// <summary>
        /// Required by XmlSerializer to create list items.
        /// </summary>
        public LocalFileParam()
        {
        }

        public LocalFileParam(string path, string filetype)
        {
            this.path = path;
            this.filetype = filetype;
        }

    }
    //文件配置
    public class FileDetailList : List<LocalFileParam>
    {
    }
}
