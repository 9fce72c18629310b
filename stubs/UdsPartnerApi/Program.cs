// Starts the partner API stand-in: UdsPartnerApi PORT [DATA_FILE]. It answers until the process is
// stopped.
using System;
using System.IO;
using System.Threading;

namespace UdsPartnerApi
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "partner-data.json");
            using (var server = new PartnerApiServer(dataFile, port))
            {
                Console.WriteLine("UDS partner API stand-in on " + server.Url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
