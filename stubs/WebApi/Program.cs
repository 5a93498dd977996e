// Stand-in for the product's web services: the command line that starts the stand-in server.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace WebApi
{
    /// <summary>
    /// dotnet run --project stubs/WebApi -- [--port 5080] [--account login:password:First:Last[:inactive|expired]]...
    ///     [--courses DIR] [--catalog DIR] [--app-version X.Y.Z] [--update-link URL] [--session-code CODE]
    ///     [--token-lifetime SECONDS] [--score course:login:score]...
    /// Runs until Ctrl+C or SIGTERM.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            WebApiOptions options;
            int port;
            try
            {
                options = WebApiOptions.Parse(args, out port);
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            options.Log = line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + line);

            var server = new WebApiServer();
            try
            {
                server.Start(port, options);
            }
            catch (Exception e) when (e is ArgumentException || e is System.IO.IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            foreach (var url in server.GetConfigUrls())
            {
                Console.WriteLine("  " + url.Key + ": " + url.Value);
            }

            // Ctrl+C or a stop signal ends the wait, and the server stops cleanly (its temporary zips go).
            var stopped = new ManualResetEventSlim();
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, context => { context.Cancel = true; stopped.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.Set(); }))
            {
                stopped.Wait();
            }
            server.Stop();
            Console.WriteLine("stopped");
            return 0;
        }
    }
}
