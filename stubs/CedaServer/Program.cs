// 替身：CEDA 登录服务器与消息服务的替身程序入口
// 用法：dotnet run --project stubs/CedaServer -- [端口，默认 9100] [用户文件，默认 users.txt]
// 标准输入的每一行 "<主题> <json>" 发布到该主题的订阅者
using CedaServer;

var server = new MessageServer(args.Length > 0 ? int.Parse(args[0]) : 9100,
    args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "users.txt"));
server.Start();
Console.WriteLine("CEDA stand-in server on 127.0.0.1:" + server.Port);
string line;
while ((line = Console.ReadLine()) != null)
{
    int space = line.IndexOf(' ');
    if (space > 0)
    {
        server.Publish(line.Substring(0, space), line.Substring(space + 1));
    }
}
Thread.Sleep(Timeout.Infinite);
