/*
 * Self-hosts the site with Nancy until the console receives Ctrl+C.
 */
using System;
using System.Configuration;
using System.Threading;
using Nancy.Hosting.Self;

namespace CALLAREL.PhotoTag.WebSite
{
    /// <summary>
    /// Starts the site on the appSettings "siteUrl" (http://127.0.0.1:8080/ when unset) and serves
    /// until Ctrl+C.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = ConfigurationManager.AppSettings["siteUrl"] ?? "http://127.0.0.1:8080/";
            var stop = new ManualResetEvent(false);
            // Setting e.Cancel keeps the process alive after Ctrl+C, so the main thread wakes from
            // WaitOne and stops the host before the using block disposes it.
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };

            using (var host = new NancyHost(new Bootstrapper(), new Uri(url)))
            {
                host.Start();
                Console.WriteLine("PhotoTag is listening on {0}; press Ctrl+C to stop.", url);
                stop.WaitOne();
                host.Stop();
            }
        }
    }
}
