/*
 * Picks a capture device by local address, opens it in promiscuous mode with an "ip and tcp"
 * filter and passes incoming TCP segments to a DatagramList. The required order is SetIP, Open and
 * Start, then Stop or Dispose. OnPacketArrival runs for each captured packet. It keeps only
 * non-SYN segments sent to the local address, and only those from the target server when one is
 * set. It then adds each one and checks the list for finished datagrams.
 */
using System;
using System.Collections.Generic;
using System.Net;
using SharpPcap;
using PacketDotNet;
using NetMonitor.View;

namespace NetMonitor.Network
{
    class PacketCapture : IDisposable
    {
        public DatagramList list = new DatagramList();
        /// <summary>
        /// Set by Start, Stop and Open, and read by Dispose to decide what to undo.
        /// </summary>
        public volatile bool captureRunning = false;
        private volatile bool deviceOpened = false;
        private ICaptureDevice device;
        public IPAddress localIP;
        public IPAddress targetServer;

        public void Open()
        {
            foreach (ICaptureDevice dev in CaptureDeviceList.Instance)
            {
                IList<SharpPcap.LibPcap.PcapAddress> addr = null;
                bool found = false;
                if (dev is SharpPcap.LibPcap.LibPcapLiveDevice)
                {
                    addr = (dev as SharpPcap.LibPcap.LibPcapLiveDevice).Addresses;
                }

                if (addr != null && addr.Count > 0)
                {
                    for (int i = 0; i < addr.Count; i++)
                    {
                        if (addr[i] != null && addr[i].Addr != null && addr[i].Addr.ipAddress != null)
                        {
                            if (localIP != null)
                            {
                                if (addr[i].Addr.ipAddress.ToString() == localIP.ToString())
                                {
                                    localIP = addr[i].Addr.ipAddress;
                                    device = dev;
                                    found = true;
                                    break;
                                }
                            }
                            else if (addr[i].Addr.ipAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork &&
                                addr[i].Addr.ipAddress.ToString() != "0.0.0.0")
                            {
                                localIP = addr[i].Addr.ipAddress;
                                device = dev;
                                found = true;
                                break;
                            }
                        }
                    }
                }
                // The inner break only leaves the address loop, so this stops the device loop.
                if (found) break;
            }
            // Throws when no device had a matching address.
            if (device == null || localIP == null)
            {
                throw new Exception("適切なデバイスが見つかりません");
            }

            device.OnPacketArrival += new PacketArrivalEventHandler(OnPacketArrival);
            int readTimeoutMilliseconds = 1000;
            if (device is SharpPcap.LibPcap.LibPcapLiveDevice)
            {
                var livePcapDevice = device as SharpPcap.LibPcap.LibPcapLiveDevice;
                // Opens in promiscuous mode with a one-second read timeout.
                livePcapDevice.Open(SharpPcap.DeviceModes.Promiscuous, readTimeoutMilliseconds);
            }
            else
            {
                // Only live LibPcap devices can be opened.
                throw new InvalidOperationException("unknown device type of " + device.GetType().ToString());
            }
            // The BPF filter passes only IPv4 TCP packets, which the cast to IPPacket in
            // OnPacketArrival relies on.
            device.Filter = "ip and tcp";
            deviceOpened = true;
        }

        public void Start()
        {
            // Requires Open to have chosen a device first; otherwise device is null.
            device.StartCapture();
            captureRunning = true;
        }
        public void Stop()
        {
            device.StopCapture();
            captureRunning = false;
        }

        /// <summary>
        /// Call before Open: Open uses localIP to choose the device, and OnPacketArrival compares
        /// against both addresses. A null local lets Open pick the first IPv4 address; a null target
        /// takes the segments of any sender.
        /// </summary>
        public void SetIP(string target, string local)
        {
            if (local == null)
            {
                localIP = null;
            }else{
                localIP = IPAddress.Parse(local);
            }

            if (target == null)
            {
                targetServer = null;
                return;
            }
            targetServer = IPAddress.Parse(target);
        }

        void OnPacketArrival(object sender, SharpPcap.PacketCapture e)
        {
            RawCapture raw = e.GetPacket();
            // Pcap timestamps are UTC and are converted to local time for the segment.
            DateTime time = TimeZoneInfo.ConvertTimeFromUtc(raw.Timeval.Date, TimeZoneInfo.Local);
            Packet packet = Packet.ParsePacket(raw.LinkLayerType, raw.Data);
            IPPacket ipPacket = (IPPacket)packet.PayloadPacket;
            TcpPacket tcpPacket = ipPacket.PayloadPacket as TcpPacket;
            if (tcpPacket == null) return;
            // SYN segments are skipped.
            if (tcpPacket.Synchronize) return;
            // Only traffic arriving at the local address is kept, so outgoing requests are
            // ignored. Addresses are compared by their string form.
            if (ipPacket.DestinationAddress.ToString() != localIP.ToString()) return;
            if (targetServer != null && ipPacket.SourceAddress.ToString() != targetServer.ToString()) return;
            list.AddSegment(new TCPSegment(tcpPacket, time));
            // Completion and the ten-minute timeout are checked only when a packet arrives.
            list.SeekComplete();
        }

        public void Dispose()
        {
            // Capture is stopped before the device is closed, and each step runs only if its flag
            // shows it happened.
            if (captureRunning) device.StopCapture();
            captureRunning = false;
            if (deviceOpened) device.Close();
            deviceOpened = false;
        }
    }
}
