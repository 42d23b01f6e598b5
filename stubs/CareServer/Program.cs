// A stand-in for the app's care service, written for this project: its command line.
// dotnet run --project stubs/CareServer -- PORT [DATAFILE]
using System;
using Microsoft.Extensions.Hosting;

namespace CareServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: CareServer PORT [DATAFILE]");
                Environment.ExitCode = 2;
                return;
            }
            var service = CareService.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Care service listening on " + service.Url);
            service.App.WaitForShutdownAsync().GetAwaiter().GetResult();
        }
    }
}
