// Stands in for the cloud REST API: runs ApiServer as a program until Ctrl+C or SIGTERM.
// dotnet run --project stubs/ApiServer -- [--port N] [--data DIR]
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        int port = 5080;
        string data = Path.Combine(AppContext.BaseDirectory, "data");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port")
            {
                port = int.Parse(args[i + 1]);
            }
            else if (args[i] == "--data")
            {
                data = Path.GetFullPath(args[i + 1]);
            }
        }

        var server = new ApiServer(data, port);
        server.Start();
        Console.WriteLine("ApiServer on " + server.BaseUrl + " (KINMAS_API_URL), data in " + data);
        server.WaitForShutdown();
    }
}
