/*
 * Detects the installed .NET Framework 4.5 or later by reading the Release DWORD under the NDP v4
 * Full key of HKLM through the 32-bit registry view. It logs a readable version name and returns
 * the raw number.
 */
using Microsoft.Win32;

namespace RALMETEC.Frame.Utils;

public static class GetDotNetVersion
{
    /// <summary>
    ///     查看当前操作系统上，是否安装了 .NET Framework版本中是否包含 4.5 以上的版本
    /// </summary>
    /// <returns></returns>
    public static int Get45PlusFromRegistry()
    {
        using (RegistryKey ndpKey =
               RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                   .OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
        {
            // A missing key or a missing Release value falls through to -1. The value is cast to
            // int, so it must be stored as a DWORD.
            if (ndpKey != null && ndpKey.GetValue("Release") != null)
            {
                LogHelper.Info(
                    ".NET Framework Version: " +
                    CheckFor45PlusVersion((int)ndpKey.GetValue("Release")));
                return (int)ndpKey.GetValue("Release");
            }

            LogHelper.Info(".NET Framework Version 4.5 or later is not detected.");
            return -1;
        }
    }

    /// <summary>
    ///     检查 Get45PlusFromRegistry查询出的结果，是否满足相应的版本信息
    /// </summary>
    /// <param name="releaseKey"></param>
    /// <returns></returns>
    private static string CheckFor45PlusVersion(int releaseKey)
    {
        // Thresholds are checked from the highest down and the first match wins. For example,
        // 461814 fails 528040 but passes 461808, giving "4.7.2". Anything below the last threshold
        // returns the fallback text.
        if (releaseKey >= 528040)
        {
            return "4.8 or later";
        }

        if (releaseKey >= 461808)
        {
            return "4.7.2";
        }

        if (releaseKey >= 461308)
        {
            return "4.7.1";
        }

        if (releaseKey >= 460798)
        {
            return "4.7";
        }

        if (releaseKey >= 394802)
        {
            return "4.6.2";
        }

        if (releaseKey >= 394254)
        {
            return "4.6.1";
        }

        if (releaseKey >= 393295)
        {
            return "4.6";
        }

        if (releaseKey >= 379893)
        {
            return "4.5.2";
        }

        if (releaseKey >= 378675)
        {
            return "4.5.1";
        }

        if (releaseKey >= 378389)
        {
            return "4.5";
        }

        return "No 4.5 or later version detected";
    }
}
