/*
 * Decides whether the client must be updated and, if so, hands control to an external updater
 * process. CheckVersion reads one or more remote XML locations from the configured source and
 * compares the local version with the remote minimum. It then compares each file's version, size
 * and MD5 with the remote list and filters the pending downloads by file type against the user's
 * products. UpdateClient runs that check on a pool thread, asks the user on the UI thread and, on
 * OK, starts the updater and exits. The single shared instance holds the local update config and
 * file-detail config loaded in its constructor, and CheckVersion changes that config's file list
 * in memory.
 */
using MDT.Tools.Wpf.AutoUpdater;
using MDT.Tools.Wpf.AutoUpdater.DiyMessageBox;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Xml;
using RALMETEC.Frame.Utils;
namespace RALMETEC.Frame.Update
{
    public class ClientUpdate
    {
        /// <summary>
        /// Becomes true in CheckVersion when a file that differs from its remote copy is flagged
        /// NeedRestart; nothing in this class resets it.
        /// </summary>
        private bool bNeedRestart = false;//是否需要拷贝文件重启客户端
        private Config config;
        /// <summary>
        /// Only its ServerUrl is used here, as the location of the remote file-type list.
        /// </summary>
        private FileDetail fileConfig;
        /// <summary>
        /// Created when the type is first used, so the config loading and the process-wide
        /// certificate callback in the constructor happen once.
        /// </summary>
        private static ClientUpdate clientUpdate = new ClientUpdate();
        public static ClientUpdate Instance { get { return clientUpdate; } }

        AutoUpdater autoUpdater = new AutoUpdater();

        private ClientUpdate()
        {
            // Replaces the process-wide ServicePointManager callback, so it also governs other
            // HTTPS requests made through that stack in this process; any SslPolicyErrors value
            // other than None rejects the connection.
            ServicePointManager.ServerCertificateValidationCallback = (a, b, e, k) => { return k == SslPolicyErrors.None; };//只接受校验通过的https证书
            // Both files are resolved against the application base directory, not the working
            // directory, so the lookup does not depend on how the process was started.
            config = Config.LoadConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConstFile.FILENAME));
            // FileDetail.LoadConfig returns an empty FileDetail when the file is missing or
            // invalid, so fileConfig is not null but its ServerUrl may be empty.
            fileConfig = FileDetail.LoadConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Consts.FILENAME));
        }

        /// <summary>
        /// 是否需要更新
        /// </summary>
        /// <returns></returns>
        public bool CheckLastVersion()
        {
            // Runs the full check synchronously, network requests included; 0 means no update or
            // that the check could not finish.
            return CheckVersion() > 0;
        }

        /// <summary>
        /// 启动线程更新
        /// </summary>
        public void UpdateClient()
        {
            // The check does network I/O, so it runs on a pool thread and only the dialog is
            // marshalled to the UI thread; the outer catch keeps an exception from escaping the
            // pool thread, where it would end the process.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    //宿主程序检测
                    int checkResult = CheckVersion();
                    LogHelper.Debug("checkResult:{0}", checkResult);
                    if (checkResult > 0)
                    {
                        try
                        {
                            Thread.Sleep(2000);
                        }
                        catch (Exception) { }

                        // Invoke blocks this pool thread until the dialog closes; the window is
                        // created on the dispatcher thread and owned by the main window so it
                        // stays modal over it.
                        Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            MessageBoxOkCancel wdmsg = new MessageBoxOkCancel();
                            wdmsg.Owner = Application.Current.MainWindow;
                            // Only the Force code from the minimum-version check alters the
                            // dialog; an Update code shows it unchanged.
                            if (checkResult == (int)Result.Force)
                            {
                                wdmsg.ForceChange();
                            }
                            wdmsg.ShowDialog();
                            // Any other answer leaves the client running; nothing here retries
                            // until UpdateClient is called again.
                            if (wdmsg.resultBox == ResultBox.OK)
                            {
                                // Passed with -e as the full path of the running executable
                                // followed by fixed '|'-separated extras.
                                string appName = Process.GetCurrentProcess().MainModule.FileName + "|admin|Beta版 本:4.0.0.00001";
                                int appid = Process.GetCurrentProcess().Id;
                                LogHelper.Info("AutoUpdater Parameter: " + string.Format("-i {0} -c {1} -uc {2} -p {3} -e {4}", checkResult, false, string.Empty, appid, appName));
                                // -i carries the same result code that chose the dialog mode, and
                                // -c is always false.
                                Process.Start("MDT.Tools.AutoUpdater.exe", string.Format("-i {0} -c {1} -uctemp {2} -p {3} -e {4}", checkResult, false, string.Empty, appid, appName));
                                LogHelper.Info(string.Format("AutoUpdate Logout [{0}]", true));
                                // Exits right after starting the updater, so this process does not
                                // keep running alongside it.
                                Environment.Exit(0);
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("Update client exception:{0}", ex);
                }
            });
        }

        /// <summary>
        /// 检测版本号
        /// </summary>
        /// <returns></returns>
        public int CheckVersion()
        {
            // Stays 0 when updating is disabled, when no remote configuration could be read, or
            // when no pending file passes the permission check.
            int checkResult = 0;
            if (config.Enabled)
            {
                string xmlStr = "";
                LogHelper.Debug(string.Format("ServerUrl:{0}", config.ServerUrl));
                // Text downloads a document whose lines are XML locations; String takes ServerUrl
                // itself as that content. Any other type leaves xmlStr empty and ends in the error
                // log below.
                if (config.Type == CheckType.Text)
                {
                    using (HttpWebClient wc = new HttpWebClient())
                    {
                        try
                        {
                            // A failed download is only logged; xmlStr stays empty and the method
                            // returns 0.
                            xmlStr = wc.DownloadString(config.ServerUrl);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);
                        }
                    }
                    LogHelper.Debug(string.Format("AutoUpdaterUrl:{0}", xmlStr));
                }
                else if (config.Type == CheckType.String)
                {
                    xmlStr = config.ServerUrl;
                }
                // Splits on Environment.NewLine (CR LF on Windows) and drops blank lines; each
                // remaining line is one candidate location.
                string[] strs = string.IsNullOrEmpty(xmlStr) ? null : xmlStr.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                if (strs != null)
                {
                    LogHelper.Debug("strs:{0}", strs);
                }
                if ((strs != null) && (strs.Length > 0))
                {
                    RemoteConfig remoteConfig = null;
                    // Tries candidates in order and keeps the first that loads: with lines A and
                    // B, if A throws, B is tried; once one parses, break skips the rest. If all
                    // fail, remoteConfig stays null.
                    foreach (var str in strs)
                    {
                        try
                        {
                            LogHelper.Debug(string.Format("str:{0}", str));
                            remoteConfig = ParseRemoteXml(str);
                            LogHelper.Debug(string.Format("remoteConfig:{0}", remoteConfig));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);
                            continue;
                        }
                        break;
                    }
                    if (remoteConfig != null)
                    {
                        #region 解析XML
                        string mandatoryVersion = remoteConfig.MinimumRequiredVersion;
                        LogHelper.Debug(string.Format("remote MinimumRequiredVersion:{0}", mandatoryVersion));
                        try
                        {
                            // Example: local 1.2.0 against minimum 1.3 gives vc < mv, so Force is
                            // returned at once and the per-file comparison is skipped. An empty or
                            // malformed version string throws here, is logged, and the file
                            // comparison still runs.
                            Version mv = new Version(mandatoryVersion);
                            Version vc = new Version(config.Version);
                            LogHelper.Debug(string.Format("mv:{0}", mv));
                            LogHelper.Debug(string.Format("vc:{0}", vc));
                            if (vc < mv)
                            {
                                LogHelper.Debug(string.Format("local version:{0}", vc));
                                return (int)Result.Force;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(ex);
                        }
                        #endregion

                        //将本地文件配置中重复文件移除
                        RemoveRepeatItem(config);

                        // Matched keys are removed from remoteFiles below, so after the loop it
                        // holds only remote entries that no local file matched.
                        var remoteFiles = remoteConfig.RemoteFiles;
                        List<DownloadFileInfo> downloadList = new List<DownloadFileInfo>();
                        foreach (var file in config.UpdateFileList)
                        {
                            // The key joins path and MD5 with an underscore, e.g. bin\a.dll with
                            // MD5 X gives "bin\a.dll_X"; a local entry whose key is absent
                            // remotely is left untouched.
                            string key = (file.Path + "_" + file.MD5).Trim();
                            RemoteFile rf;
                            if (remoteFiles.TryGetValue(key, out rf))
                            {
                                LogHelper.Debug(string.Format("file.Path:{0}", file.Path));
                                try
                                {
                                    Version v1 = new Version(rf.LastVer);
                                    Version v2 = new Version(file.LastVer);
                                    LogHelper.Debug(string.Format("v1:{0}, v2:{1}, rf.Size:{2}, file.Size:{3}, rf.MD5:{4}, file.MD5:{5}", v1, v2, rf.Size, file.Size, rf.MD5, file.MD5));
                                    // Queued when the remote version is newer or size or MD5
                                    // differ, e.g. remote 2.0.1 against local 2.0.0. The local
                                    // entry's version and size are then updated in memory only;
                                    // its MD5 is not.
                                    if (v1 > v2 || rf.Size != file.Size || rf.MD5 != file.MD5)
                                    {
                                        downloadList.Add(new DownloadFileInfo(rf.Url, file.Path, rf.LastVer, rf.Size));
                                        file.LastVer = rf.LastVer;
                                        file.Size = rf.Size;
                                        if (rf.NeedRestart)
                                        {
                                            bNeedRestart = true;
                                        }
                                    }
                                    //防止remoteFiles中有{路径->文件}的映射重复
                                    remoteFiles.Remove(key);
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Error(ex);
                                }
                            }
                        }

                        // LocalEnv.UserInfo.prods serves as the login type matched against each
                        // queued file's type.
                        if (CheckFilePermission(remoteFiles, downloadList, LocalEnv.UserInfo.prods))
                        {
                            checkResult = (int)Result.Update;
                        }
                        // Update is returned only if at least one queued file, changed or new, is
                        // allowed; otherwise 0 even when files differ.
                        return checkResult;
                    }
                    else
                    {
                        LogHelper.Error("AutoUpdater IsUpdate no autoUpdaterUrl:" + config.ServerUrl);
                    }
                }
                else
                {
                    LogHelper.Error("AutoUpdater IsUpdate no autoUpdaterUrl:" + config.ServerUrl);
                }
            }
            return checkResult;
        }

        /// <summary>
        /// 移除本地文件配置中存在重复文件
        /// </summary>
        /// <param name="config"></param>
        private static void RemoveRepeatItem(Config config)
        {
            // Keys use the same path_MD5 form as CheckVersion; the first entry with a key is kept
            // and later ones are collected, e.g. [a_X, b_Y, a_X] marks only the third.
            HashSet<string> hashSet = new HashSet<string>();
            List<LocalFile> repeatList = new List<LocalFile>();
            foreach (var file in config.UpdateFileList)
            {
                string key = (file.Path + "_" + file.MD5).Trim();
                if (!hashSet.Add(key))
                {
                    repeatList.Add(file);
                }
            }

            // Removal runs after the scan because changing a List while enumerating it with
            // foreach throws.
            foreach (var item in repeatList)
            {
                config.UpdateFileList.Remove(item);
                LogHelper.Debug("移除本地重复更新配置项: path=" + item.Path + "; md5=" + item.MD5 + " ");
            }
            // The file is rewritten only when something was removed; a failed save is logged and
            // the in-memory list stays deduplicated.
            if (repeatList.Count > 0)
            {
                try
                {
                    config.SaveConfig(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConstFile.FILENAME));
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                    LogHelper.Error("RemoveRepeatItem error");
                }
            }
        }

        /// <summary>
        /// 根据文件名获取文件类型
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private string GetFileType(string filePath, FileDetail remoteFileConfig)
        {
            // Returns the Filetype of the first entry whose Path equals filePath exactly (ordinal,
            // case-sensitive); empty when filePath is empty or nothing matches, and an empty type
            // makes the permission check skip that file.
            string fileType = string.Empty;
            if (!string.IsNullOrEmpty(filePath))
            {
                foreach (var item in remoteFileConfig.UpdateFileList)
                {
                    if (item.Path.Equals(filePath))
                    {
                        fileType = item.Filetype;
                        break;
                    }
                }
            }
            return fileType;
        }

        /// <summary>
        /// 检查文件部门权限
        /// </summary>
        /// <param name="listRemoteFile"></param>
        /// <returns></returns>
        private bool CheckFilePermission(Dictionary<string, RemoteFile> listRemoteFile, List<DownloadFileInfo> downloadList, string loginType)
        {
            // Stays false when nothing is queued, when the remote file-type list cannot be loaded,
            // or when no queued file is allowed.
            bool bResult = false;
            //远程文件添加到配置里
            foreach (var item in listRemoteFile.Values)
            {
                // Every remote entry left unmatched by CheckVersion is a new file: it is queued
                // and added to the local config's list in memory.
                downloadList.Add(new DownloadFileInfo(item.Url, item.Path, item.LastVer, item.Size));
                LocalFile localFile = new LocalFile(item.Path, item.LastVer, item.Size, item.MD5);
                config.UpdateFileList.Add(localFile);
            }
            //判断下载文件权限
            if ((downloadList != null) && (downloadList.Count > 0))
            {
                FileDetail remoteFileConfig = null;
                try
                {
                    LogHelper.Debug("FileConfig serverurl:" + fileConfig.ServerUrl);
                    // Fetched only when something is queued; a load or parse failure is logged and
                    // leads to false.
                    remoteFileConfig = ParseRemoteFileXml(fileConfig.ServerUrl);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex);
                }
                if (remoteFileConfig != null)
                {
                    // Stops at the first allowed file, so one permitted file is enough to report
                    // an update.
                    foreach (var item in downloadList)
                    {
                        string fileType = GetFileType(item.FileName, remoteFileConfig);
                        LogHelper.Debug("FileName:" + item.FileName + ", FileType:" + fileType);
                        // A type of SYSTEM in any case allows the file for every user; any other
                        // type is allowed when loginType contains it as a case-insensitive
                        // substring, e.g. loginType "abc,xyz" allows type "XYZ".
                        if (!string.IsNullOrEmpty(fileType))
                        {
                            //公共文件直接下载
                            if (fileType.ToUpper() == "SYSTEM")
                            {
                                bResult = true;
                                break;
                            }
                            else
                            {
                                //非公共文件判断登录类型
                                if (loginType.ToUpper().Contains(fileType.ToUpper()))
                                {
                                    bResult = true;
                                    break;
                                }
                            }
                        }
                    }//foreach
                }
                else
                {
                    LogHelper.Error("AutoUpdater FileDetail no serverurl:" + config.ServerUrl);
                }
            }
            return bResult;
        }

        /// <summary>
        /// 解析远程配置信息
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private RemoteConfig ParseRemoteXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            // XmlDocument.Load(string) treats its argument as a file path or URL, so each line
            // from CheckVersion is the location of an XML document, not XML text; load and parse
            // errors reach the caller's catch.
            doc.Load(xml);
            return new RemoteConfig(doc);
        }


        /// <summary>
        /// 文件配置信息
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private FileDetail ParseRemoteFileXml(string url)
        {
            XmlDocument doc = new XmlDocument();
            // Like ParseRemoteXml, url is fetched and parsed by XmlDocument.Load, and failures
            // reach CheckFilePermission's catch.
            doc.Load(url);
            return new FileDetail(doc);
        }

    }
}
