// Stand-in for Apple's push server (APNs), which is not rebuilt here: no network. It prints one
// line saying what it received.
using System;

namespace PushSharp.Apple
{
    internal static class ApnsStandIn
    {
        public static void Receive(string host, int port, string deviceToken, string payload)
        {
            Console.WriteLine("APNs stand-in {0}:{1} received for {2}: {3}", host, port, deviceToken, payload);
        }
    }
}
