// 替身：ClientUpdate 启动的更新程序 MDT.Tools.AutoUpdater.exe 的替身，不下载也不替换文件
// 只读 -p 后的客户端进程号和 -e 后到第一个 "|" 为止的客户端路径：等该进程退出后重新启动客户端
using System.Diagnostics;

int pid = int.Parse(args[Array.IndexOf(args, "-p") + 1]);
string appPath = string.Join(" ", args.Skip(Array.IndexOf(args, "-e") + 1)).Split('|')[0];
try
{
    Process.GetProcessById(pid).WaitForExit();
}
catch (ArgumentException)
{
    // 进程已经退出
}
Process.Start(appPath);
