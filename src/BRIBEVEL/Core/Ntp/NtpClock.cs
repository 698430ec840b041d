/*
 * Sets a clock from an NTP server through a chain of asynchronous callbacks. Sync clears Ready,
 * and AcquireServer resolves the next host in the rotating srvs list to an IPv4 address. Sync then
 * connects a UDP socket, sends a 48-byte request and receives the reply into the same buffer. It
 * converts the timestamp at offsets 40–47 into ServerTime. Ready is set and OnReady raised only
 * after a reply is handled; on the shown failure paths the chain stops with Ready false and no
 * event.
 */
using System;
using System.Net;
using System.Net.Sockets;
using UnityEngine;

namespace BRIBEVEL.Core.Ntp
{
    public class NtpClock
    {
		public event Action OnReady;

		public bool Ready { get; private set; }
		public DateTime ServerTime { get; private set; }

        /// <summary>
        /// Standard NTP port.
        /// </summary>
        int m_port = 123;

        /// <summary>
        /// Last server tried.
        /// </summary>
        uint m_lastSrv = 0;

        const byte m_offTime = 40;

        #region Server Pool

        /// <summary>
        /// Site of pool.ntp.org servers, from which to decide from.
        /// </summary>
        static string[] srvs = new string[] {
            "time.nist.gov",
            "europe.pool.ntp.org",
            "asia.pool.ntp.org",
            "oceania.pool.ntp.org",
            "north-america.pool.ntp.org",
            "south-america.pool.ntp.org",
            "africa.pool.ntp.org",
            "ntp1.inrim.it",
            "ntp2.inrim.it",
            "pool.ntp.org"
        };
        #endregion

        /// <summary>
        /// Acquires an ntp server.
        /// </summary>
        /// <param name="complete">Called with the server address, or null if none was found.</param>
        private void AcquireServer(Action<IPAddress> complete)
        {
            IPAddress address = null;
            // The index advances before use, so the first Sync tries index 1; with ten hosts,
            // index 9 wraps to (9 + 1) % 10 = 0.
            m_lastSrv = (m_lastSrv + 1) % ((uint)srvs.Length);

            try
            {
                Dns.BeginGetHostEntry(srvs[m_lastSrv], (dnsResult) =>
                {
                    IPAddress[] addressList = null;
                    // A resolution error becomes an empty result, so it reaches complete as a null
                    // address.
                    try { addressList = Dns.EndGetHostEntry(dnsResult).AddressList; } catch (SocketException) { }
                    if (addressList == null || addressList.Length == 0)
                    {
                        Debug.LogWarning("No NTP server found!");
                    }
                    else
                    {
                        // The socket is IPv4, so an IPv6 address listed first is passed over.
                        address = Array.Find(addressList, a => a.AddressFamily == AddressFamily.InterNetwork);
                    }

					// Called from the DNS completion callback, not from the thread that called
					// Sync.
					if (complete != null)
						complete(address);
                }, null);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Exception ocurred acquiring NTP server: " + e.Message);
				// A synchronous failure reports null the same way an asynchronous one does.
				if (complete != null)
					complete(address);
            }
        }

        /// <summary>
        /// Starts synchronizing the clock with an NTP server.
        /// </summary>
        public void Sync()
        {
			Ready = false;

            AcquireServer((address) =>
            {
                NtpClock self = this;
                // A null address ends Sync here, leaving Ready false.
                if (address != null)
                {
                    var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    IPEndPoint endpoint = new IPEndPoint(address, m_port);
                    socket.BeginConnect(endpoint, (connectResult) =>
                    {
                        try
                        {
                            // One buffer serves as both the request and the reply.
                            byte[] data = new byte[48];
                            data[0] = 0x23;
                            for (int i = 1; i < 48; ++i)
                                data[i] = 0;
                            socket.BeginSend(data, 0, 48, SocketFlags.None, (sendResult) =>
                            {
                                // Send or receive errors end the chain quietly.
                                try { socket.EndSend(sendResult); } catch (SocketException) { return; }
                                socket.BeginReceive(data, 0, 48, SocketFlags.None, (receiveResult) =>
                                {
                                    try { socket.EndReceive(receiveResult); } catch (SocketException) { return; }

                                    // NTP fields are big-endian; reversing the bytes lets
                                    // BitConverter read them on a little-endian host.
                                    byte[] secsbytes = new byte[4];
                                    secsbytes[3] = data[40];
                                    secsbytes[2] = data[41];
                                    secsbytes[1] = data[42];
                                    secsbytes[0] = data[43];

                                    byte[] msbytes = new byte[4];
                                    msbytes[3] = data[44];
                                    msbytes[2] = data[45];
                                    msbytes[1] = data[46];
                                    msbytes[0] = data[47];

                                    // Seconds become milliseconds, and the 32-bit fraction is
                                    // scaled to milliseconds, e.g. fraction 0x80000000 gives
                                    // 2147483648 * 1000 / 4294967296 = 500 ms.
                                    long packetTime = (long)BitConverter.ToUInt32(secsbytes, 0) * 1000
                                                    + (long)BitConverter.ToUInt32(msbytes, 0) * 1000 / 0x100000000L;
                                    // NTP counts seconds from 1900-01-01; the resulting DateTime
                                    // has an unspecified Kind.
                                    DateTime netTime = new DateTime(1900, 1, 1);
                                    // Milliseconds are converted to ticks at 10,000 ticks per
                                    // millisecond.
                                    netTime += TimeSpan.FromTicks(packetTime * 10000);

                                    // OnReady is raised on the socket callback thread.
                                    self.ServerTime = netTime;
									self.Ready = true;

									if (self.OnReady != null)
										self.OnReady();

                                    socket.EndConnect(connectResult);
                                }, socket);
                            }, socket);
                        }
                        catch (SocketException)
                        {

                        }
                    }, socket);
                }
            });
        }
    }
}
