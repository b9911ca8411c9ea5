/*
 * Creates a file path's parent folder and any missing ancestors. A folder that already exists is
 * left as is.
 */
namespace RALMETEC.Frame.Utils;

public class FileHelper
{
    /// <summary>
    ///     创建文件所在的文件夹
    /// </summary>
    public static void CreateDirectory(string filePath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(filePath));
    }
}
