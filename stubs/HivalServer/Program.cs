// Stand-in for the app server: hosts HivalService on localhost at the port it is given, until stopped.
using System;
using System.ServiceModel;
using System.Threading;

namespace HivalServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = HivalService.Open(int.Parse(args[0]));
            Console.WriteLine("HivalServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
