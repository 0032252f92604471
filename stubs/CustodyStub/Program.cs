// Stand-in for the Liminal and Fireblocks custody APIs, used only to run and test this program here.
// Usage: mono CustodyStub.exe [prefix] [liminalApiKey] [fireblocksApiKey]
// Defaults: http://127.0.0.1:8734/ liminal-local-key fireblocks-local-key. Runs until Ctrl+C or kill.
using System;
using System.Threading;

namespace CustodyStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8734/";
            string liminalKey = args.Length > 1 ? args[1] : "liminal-local-key";
            string fireblocksKey = args.Length > 2 ? args[2] : "fireblocks-local-key";
            CustodyServer.Log = line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
            CustodyServer.Start(prefix, liminalKey, fireblocksKey);
            Console.WriteLine("CustodyStub listening on " + CustodyServer.Prefix);
            var done = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.WaitOne();
            CustodyServer.Stop();
        }
    }
}
