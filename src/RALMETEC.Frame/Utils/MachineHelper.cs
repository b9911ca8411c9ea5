/*
 * Collects facts about the local machine and process from WMI, the registry, DNS and the current
 * thread, mostly as strings. Login and UpdatePassword in LoginHandler use the operating system,
 * system type, IP and MAC helpers to build the client environment block of each request. The
 * methods are static and hold no state, so every call queries afresh. Those that query WMI, the
 * registry or DNS mostly catch their own errors and return a fallback: unknow for the WMI lookups,
 * an empty string or list for network data, and Environment.OSVersion for the operating system
 * name.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RALMETEC.Frame.Utils {
    public class MachineHelper {
        /// <summary>
        /// 是否是64位的实现
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitProcess() {
            // Pointer size is 8 bytes in a 64-bit process and 4 in a 32-bit one, so this reflects
            // the process, not the operating system.
            return IntPtr.Size == 8;
        }
        /// <summary>
        /// 获取电脑系统类型
        /// </summary>
        /// <returns></returns>
        public static string GetSystemType() {
            try {
                string systemType = "";
                // Returns the SystemType of the last instance enumerated, an empty string if there
                // is none, and unknow if the query fails.
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject mo in mc.GetInstances()) {
                    //系统类型  
                    systemType = mo["SystemType"].ToString();
                }
                return systemType;
            } catch {
                return "unknow";
            }
        }
        /// <summary>
        /// 获取电脑总物理内存
        /// </summary> 
        public static string GetTotalPhysicalMemory() {
            try {
                string strTotalPhysicalMemory = "";
                ManagementClass mc = new ManagementClass("Win32_ComputerSystem");
                foreach (ManagementObject mo in mc.GetInstances()) {
                    strTotalPhysicalMemory = mo["TotalPhysicalMemory"].ToString();
                    // TotalPhysicalMemory is in bytes; dividing by 1000 three times gives decimal
                    // gigabytes, and N0 rounds to a whole number with culture group separators,
                    // e.g. 17179869184 bytes gives 17.18 and then 17.
                    strTotalPhysicalMemory = (decimal.Parse(strTotalPhysicalMemory) / 1000m / 1000m / 1000m).ToString("N0");
                }
                return strTotalPhysicalMemory;
            } catch {
                return "unknow";
            }
        }
        /// <summary>
        /// 获取系统颜色模式
        /// </summary> 
        public static String GetSystemColor() {
            return null;
        }
        /// <summary>
        /// 获取电脑操作系统
        /// </summary> 
        public static string GetOperatingSystem() {
            string os = Environment.OSVersion.ToString();
            try {
                // Replaces the OSVersion fallback with the registry ProductName; a missing key or
                // value makes the chained call throw, the error is logged and the fallback is
                // returned.
                os = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion").GetValue("ProductName").ToString();
            } catch(Exception e) {
                LogHelper.Error(e);
            }
            return os;
        }
        /// <summary>
        /// 获取浏览器信息
        /// </summary> 
        public static string GetBrowser() {
            Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer");
            // A missing key or svcVersion value yields an empty string; there is no catch, so a
            // registry access error reaches the caller.
            return key == null ? "" : key.GetValue("svcVersion")?.ToString() ?? "";
        }
        /// <summary>
        /// 获取http版本
        /// </summary> 
        public static string GetHttp() {
            return null;
        }

        /// <summary>
        /// 获取系统语言
        /// </summary>
        /// <returns></returns>
        public static bool GetLanguage() {
            // True only when the current thread culture name is exactly zh-CN; zh-TW or plain zh
            // give false.
            return Thread.CurrentThread.CurrentCulture.Name == "zh-CN";
        }

        public static bool text() {
            return false;
        }
        /// <summary>
        /// 获取.NET Framework版本
        /// </summary> 
        public static string GetNetFramework() {
            int success = 0;
            StringBuilder info = new StringBuilder();
            try {
                // Lists each v-prefixed subkey that has an SP value and an Install value of 1,
                // appending name, version and SP with a separator; subkeys without an Install
                // value go only to the console, not to the result.
                using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\")) {
                    foreach (string versionKeyName in ndpKey.GetSubKeyNames()) {
                        if (versionKeyName.StartsWith("v")) {
                            using Microsoft.Win32.RegistryKey versionKey = ndpKey.OpenSubKey(versionKeyName);
                            string version = (string)versionKey.GetValue("Version", "");
                            string sp = versionKey.GetValue("SP", "").ToString();
                            string install = versionKey.GetValue("Install", "").ToString();
                            if (install == "")
                                Console.WriteLine(versionKeyName + "  " + version);
                            else {
                                if (sp != "" && install == "1") {
                                    info.Append(versionKeyName + "  " + version + "  SP" + sp + " ; ");
                                    if ((versionKeyName.Contains("v2.0") && sp != "2") || (versionKeyName.Contains("v3.0") && sp != "2") || (versionKeyName.Contains("v3.5") && sp != "1")) {
                                        success = -1;//安装未完成
                                    } else if ((versionKeyName.Contains("v2.0") && sp == "2") || (versionKeyName.Contains("v3.0") && sp == "2") || (versionKeyName.Contains("v3.5") && sp == "1")) {
                                        if (success != -1)
                                            success++;
                                    }

                                }
                            }
                        }
                    }
                }
                try {
                    // Appends the newest version whose minimum Release number is reached.
                    // Thresholds are checked from highest down, so the first match wins: 528040
                    // through 533319 give v4.8, and a value below 378389 appends nothing. A
                    // missing key or value is ignored silently.
                    using (Microsoft.Win32.RegistryKey ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\")) {
                        int releaseKey = (int)ndpKey.GetValue("Release");
                        if (releaseKey >= 533320)
                            info.Append("v4.8.1 ; ");
                        else if (releaseKey >= 528040)
                            info.Append("v4.8 ; ");
                        else if (releaseKey >= 461808)
                            info.Append("v4.7.2 ; ");
                        else if (releaseKey >= 461308)
                            info.Append("v4.7.1 ; ");
                        else if (releaseKey >= 460798)
                            info.Append("v4.7 ; ");
                        else if (releaseKey >= 394802)
                            info.Append("v4.6.2 ; ");
                        else if (releaseKey >= 394254)
                            info.Append("v4.6.1 ; ");
                        else if (releaseKey >= 393295)
                            info.Append("v4.6 ; ");
                        else if (releaseKey >= 379893)
                            info.Append("v4.5.2 ; ");
                        else if (releaseKey >= 378675)
                            info.Append("v4.5.1 ; ");
                        else if (releaseKey >= 378389)
                            info.Append("v4.5  ; ");
                    }
                } catch (Exception) {
                }

            } catch (Exception ex) {
                // Because the v4 check sits inside this try, an error while listing the older
                // versions also skips it, and whatever was appended so far is returned.
                LogHelper.Error(ex.Message);
            }
            return info.ToString();
        }
        /// <summary>
        /// 主机名
        /// </summary>
        /// <returns></returns>
        public static String HostName {
            get {
                return Dns.GetHostName();
            }
        }

        /// <summary>
        /// Joins with commas and returns an empty string for null or empty input. An empty entry is
        /// dropped only while nothing has been collected yet: a, empty, b gives a,,b, but empty, a
        /// gives a.
        /// </summary>
        public static string ListToString(List<string> strings) {
            string ips = string.Empty;
            if (strings != null) {
                foreach (string str in strings) {
                    if (string.IsNullOrEmpty(ips)) {
                        ips = str;
                    } else {
                        ips += "," + str;
                    }
                }
            }
            return ips;

        }

        /// <summary>
        /// 获取ip信息
        /// </summary>
        /// <returns></returns>
        public static String GetIP() {
            // Includes every address the host name resolves to, IPv6 as well as IPv4, in resolver
            // order.
            return ListToString(GetIPList());
        }

        /// <summary>
        /// 获取MAC信息
        /// </summary>
        /// <returns></returns>
        public static String GetMAC() {
            return ListToString(GetMacList());
        }

        /// <summary>
        /// 获取IpV4地址
        /// </summary>
        /// <returns></returns>
        public static String GetIpV4() {
            string ret = "";
            try {
                // Takes the first IPv4 entry the resolver returns, or an empty string when there
                // is none or the lookup fails.
                IPAddress[] addressList = Dns.GetHostEntry(HostName).AddressList;
                for (int index = 0; index < addressList.Length; index++) {
                    var item = addressList[index];
                    if (item.AddressFamily == AddressFamily.InterNetwork) {
                        ret = item.ToString();
                        break;
                    }
                }
            } catch (Exception e) {
                LogHelper.Error(e);
            }
            return ret;
        }

        /// <summary>
        /// 获取IP地址
        /// </summary>
        /// <returns></returns>
        public static List<String> GetIPList() {
            List<String> ret = new List<string>();
            try {
                IPAddress[] addressList = Dns.GetHostEntry(HostName).AddressList;
                for (int index = 0; index < addressList.Length; index++) {
                    var item = addressList[index];
                    ret.Add(item.ToString());
                }
            } catch (Exception e) {
                LogHelper.Error(e);
            }
            return ret;
        }

        /// <summary>
        /// 获取可用的MAC地址
        /// </summary>
        /// <returns></returns>
        public static List<String> GetMacList() {
            List<String> ret = new List<string>();
            try {

                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");

                foreach (ManagementObject mo in mc.GetInstances()) {
                    // Only adapters with IP enabled are listed, with the MAC as WMI reports it; an
                    // error on any adapter ends the loop, and the addresses gathered before it are
                    // returned.
                    if (mo["IPEnabled"].ToString() == "True")
                        ret.Add(mo["MacAddress"].ToString());
                }
            } catch (Exception e) {
                LogHelper.Error(e);
            }
            return ret;

        }

        public static string GetMacByNetworkInterface() {
            List<String> ret = new List<string>();
            try {
                ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
                foreach (var item in mc.GetInstances())
                {
                    using (ManagementObject mo = (ManagementObject)item)
                    {
                        if (mo["IPEnabled"].ToString() == "True") {
                            // Same adapters as GetMacList, but colons become hyphens and each WMI
                            // object is disposed after use; the result is one comma-joined string.
                            string mac = mo["MacAddress"].ToString().Replace(":", "-");
                            ret.Add(mac);
                        }
                    }
                }
            } catch (Exception e) {
                LogHelper.Error(e);
            }
            return ListToString(ret);

        }
    }
}
