/*
 * Asks an NTP server for the current time and returns it as a local DateTime. The parameterless
 * overload passes a fixed host name. The string overload resolves that name through DNS and
 * targets the first address on port 123, the standard NTP port. The endpoint overload makes a
 * single UDP request and reply exchange, then converts the reply's transmit timestamp.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Belsarel.Utilities.WebTime
{
    public class NtpClient
    {

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DateTime GetNetworkTime()
        {
            return GetNetworkTime("time-a.nist.gov");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DateTime GetNetworkTime(string ntpServer)
        {

            var addresses = Dns.GetHostEntry(ntpServer).AddressList;

            if (addresses == null || addresses.Length == 0)
                throw new ArgumentException("Could not resolve ip address from '" + ntpServer + "'.", "ntpServer");

            IPEndPoint ep = new IPEndPoint(addresses[0], 123);

            return GetNetworkTime(ep);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static DateTime GetNetworkTime(IPEndPoint ep)
        {
            Socket s =
                new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            s.Connect(ep);

            byte[] ntpData = new byte[48]; // RFC 2030

            // Only the first header byte of the request is nonzero. The server's reply overwrites
            // this same buffer.
            ntpData[0] = 0x1B;

            for (int i = 1; i < 48; i++)
                ntpData[i] = 0;

            s.Send(ntpData);

            s.Receive(ntpData);

            byte offsetTransmitTime = 40;
            ulong intpart = 0;
            ulong fractpart = 0;

            // Bytes 40 to 43 hold whole seconds and 44 to 47 the fraction, each big-endian, so
            // they are folded in most significant byte first.
            for (int i = 0; i <= 3; i++) intpart = 256 * intpart + ntpData[offsetTransmitTime + i];
            for (int i = 4; i <= 7; i++) fractpart = 256 * fractpart + ntpData[offsetTransmitTime + i];

            // The fraction counts units of 1/2^32 second, so multiplying by 1000 and dividing by
            // 2^32 gives milliseconds; a fraction of 0x80000000 adds 500.
            ulong milliseconds = intpart * 1000 + (fractpart * 1000) / 0x100000000L;

            s.Close();

            TimeSpan timeSpan = TimeSpan.FromTicks((long)milliseconds * TimeSpan.TicksPerMillisecond);

            // NTP seconds count from the epoch built here, so adding the span gives the time in
            // UTC.
            DateTime dateTime = new DateTime(1900, 1, 1);
            dateTime += timeSpan;

            // The local offset at that instant, daylight saving included, converts the UTC value
            // to local time.
            TimeSpan offsetAmount = TimeZone.CurrentTimeZone.GetUtcOffset(dateTime);
            DateTime networkDateTime = (dateTime + offsetAmount);

            return networkDateTime;
        }
    }
}
