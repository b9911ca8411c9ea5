/*
 * Reads and writes key/value pairs in a single INI-format file, data\history.data under the
 * application base directory, through the Win32 private-profile functions.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace RALMETEC.Frame.Utils;

public class IniFileHelper
{

#region Private Variables

    private static string inipath = AppDomain.CurrentDomain.BaseDirectory + "data\\history.data";
    public const string LoginData = "Login";

    // 声明INI文件的写操作函数 WritePrivateProfileString()
    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key,
        string val, string filePath);

    // 声明INI文件的读操作函数 GetPrivateProfileString()
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def,
        StringBuilder retVal, int size, string filePath);

#endregion

#region Private Methods

    private static bool ExistINIFile()
    {
        return File.Exists(inipath);
    }

#endregion

#region Public Methods

    public static void WriteValue(string Section, string Key, string Value)
    {
        // When the file is missing, FileHelper.CreateDirectory is first handed the file path;
        // WritePrivateProfileString then creates the file itself.
        if (!ExistINIFile())
        {
            FileHelper.CreateDirectory(inipath);
        }

        WritePrivateProfileString(Section, Key, Value, inipath);
    }

    public static string ReadValue(string Section, string Key)
    {
        // Returns null when the file is absent and an empty string when the section or key is
        // missing. Values longer than the 5000-character buffer come back truncated.
        if (ExistINIFile())
        {
            // 每次从ini中读取多少字节
            var temp = new StringBuilder(5000);
            GetPrivateProfileString(Section, Key, "", temp, 5000, inipath);
            return temp.ToString();
        }

        return null;
    }
#endregion

}
