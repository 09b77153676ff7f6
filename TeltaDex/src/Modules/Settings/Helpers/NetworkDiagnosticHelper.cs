/*
 * Runs one-shot network probes against a host and writes each outcome to the network diagnostic
 * logger. There are five: a TCP connect, a request through the configured default proxy, a DNS
 * lookup, and two throughput estimates (one by ICMP echo, one by a TCP round trip). The boolean
 * probes return true on success, while the two stability probes return a localized status text
 * chosen by a 500 KB/s threshold. The static logger is resolved from the IoC container when the
 * type initializes, and again by any method that finds it still null, so the container must be
 * able to supply an ILogManager before any probe runs.
 */
using Caliburn.Micro;
using NLog;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using TeltaDex.Managers.Interfaces;
using TeltaDex.Properties;

namespace TeltaDex.Modules.Settings.Helpers
{
    /// <summary>
    /// Static probes that log to the network diagnostic logger. Each catches only the exception
    /// type it expects and reports that failure as false or as a status text. Any other exception
    /// type, such as an empty host name, reaches the caller unless the method catches Exception.
    /// </summary>
    public class NetworkDiagnosticHelper
    {
        private static ILogger _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;

        /// <summary>
        /// Opens an IPv4 TCP connection to ip:port and closes it at once; connecting is the whole
        /// test and no data is sent. A refused or timed-out connection raises SocketException and
        /// yields false, and the socket is closed in finally on both paths.
        /// </summary>
        public static bool CheckNetworkStatus(string ip, int port)
        {
            if (_netLogger == null)
            {
                _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;
            }
            bool result = false;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                socket.Connect(ip, port);
                result = true;
                _netLogger.Info("网络状态检查完成");
            }
            catch (SocketException ex)
            {
                result = false;
                _netLogger.Error("网络状态检查Error:" + ex.Message);
            }
            finally
            {
                socket.Close();
            }
            return result;
        }


        public static bool CheckNetworkProxy(string address)
        {
            bool result = false; 
            if (_netLogger == null)
            {
                _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;
            }
            // Only a WebProxy instance with a non-null Address counts as a configured proxy. Any
            // other default proxy type, or none, makes the cast yield null and the method return
            // true without sending a request.
            WebProxy proxyObject = WebRequest.DefaultWebProxy as WebProxy;

            // have we got a proxy object ?
            if (proxyObject != null && proxyObject.Address != null)
            {
                try
                {
                    // Sends a real request to address through the proxy, and any response
                    // GetResponse returns counts as success; disposing it releases the connection.
                    // An HTTP error status or an unreachable proxy surfaces as WebException and
                    // leaves result false.
                    WebRequest req = WebRequest.Create(address);
                    req.Proxy = proxyObject;

                    // see if we can connect ok
                    using (req.GetResponse())
                    {
                        result = true;
                    }
                }
                catch (WebException ex)
                {
                    _netLogger.Error("网络代理检查Error:" + ex.Message);
                }
            }
            else
            {
                result = true;
            }
            // Logged on every path that does not throw, including the failed and no-proxy cases.
            _netLogger.Info("网络代理检查完成");
            return result;
        }

        /// <summary>
        /// Passes when the name resolves; an IP address needs no lookup. Only a SocketException
        /// counts as a failure.
        /// </summary>
        public static bool CheckDNSServer(string address)
        {
            if (_netLogger == null)
            {
                _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;
            }
            bool result = false;
            try
            {
                // The resolved addresses are discarded; only whether the call throws matters.
                Dns.GetHostAddresses(address);
                result = true;
                _netLogger.Info("DNS服务检查完成");
            }
            catch (SocketException ex)
            {
                _netLogger.Error("DNS服务检查Error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Sends ten 1 KB echo requests, each with a one-second timeout, and turns the answered
        /// ones into a rate. The ip must be a literal address, because IPAddress.Parse throws
        /// FormatException on a host name, which the catch-all turns into the unavailable text.
        /// </summary>
        public static string CheckNetworkStability(string ip)
        {
            string result = Resources.Stable ?? "";
            if (_netLogger == null)
            {
                _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;
            }
            try
            {
                using Ping ping = new Ping();
                PingOptions po = new PingOptions();
                po.DontFragment = true;
                int dataLen = 1024;
                byte[] bf = new byte[dataLen];
                int timeOut = 1000;
                int cnt = 0;
                int sumTest = 10;
                long sendBytes = 0;
                Stopwatch watch = new Stopwatch();
                watch.Start();
                while (cnt < sumTest)
                {
                    // Each answered echo counts twice, once for the request and once for the
                    // reply, so ten successes give 20480 bytes.
                    if (ping.Send(IPAddress.Parse(ip), timeOut, bf, po).Status == IPStatus.Success)
                        sendBytes += dataLen * 2;
                    cnt++;
                }
                watch.Stop();
                // No answered ping at all means the host is unavailable, not slow.
                if (sendBytes > 0)
                {
                    // Integer arithmetic truncates at each step. For example, 20480 bytes in 200
                    // ms gives 20480/200 = 102, then 102000, then 102000/1024 = 99 KB/s, which is
                    // in the poor band. Timed-out echoes still add to the elapsed time.
                    long speed = sendBytes / watch.ElapsedMilliseconds * 1000 / 1024;
                    if (speed <= 500)
                    {
                        result = Resources.PoorText ?? "";
                    }
                    else if (speed > 500)
                    {
                        result = Resources.GoodText ?? "";
                    }
                }
                else
                {
                    result = Resources.UnavailableText ?? "";
                }
                _netLogger.Info("网络稳定性检查完成");
            }
            catch (Exception ex)
            {
                result = Resources.UnavailableText ?? "";
                _netLogger.Error("网络稳定性检查Error:" + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Measures a TCP round trip: it sends 1024 zero bytes, reads until the server closes its
        /// side, and rates the total bytes moved against the time taken. It only finishes if the
        /// peer ends the stream. A peer that keeps the connection open without sending makes
        /// Receive time out after 5 s, which throws and yields the unavailable text.
        /// </summary>
        public static string CheckNetworkStabilityBySocket(string serverIP, int port)
        {
            string result = Resources.Stable ?? "";
            if (_netLogger == null)
            {
                _netLogger = IoC.Get<ILogManager>().NetDiagnosticLogger;
            }
            try
            {
                byte[] bPacket = new byte[1024 * 1];

                using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(serverIP, port);
                // Set after Connect, so it bounds only the receives and not the connect attempt.
                socket.ReceiveTimeout = 5000;
                int iSentLen;
                iSentLen = 0;
                DateTime dtStart = System.DateTime.Now;
                // The same buffer is reused for receiving, so after the first Receive it holds
                // whatever the server sent.
                socket.Send(bPacket);
                //计算总共发送的长度
                iSentLen += bPacket.Length;
                //收包的长度                    
                int iRevLen = socket.Receive(bPacket);
                int iReadLen = iRevLen;
                //计算 发送到收到一个完整包的耗时
                DateTime dtAfterRev = System.DateTime.Now;
                //循环直到全部数据包全部接收完毕...
                while (iRevLen > 0)
                {
                    // Receive returns 0 only when the peer has shut down its sending side, which
                    // ends the loop.
                    iRevLen = socket.Receive(bPacket);
                    iReadLen += iRevLen;
                }
                DateTime dtEnd = System.DateTime.Now;
                TimeSpan ts1 = dtAfterRev - dtStart;
                TimeSpan ts2 = dtEnd - dtAfterRev;
                //KB为单位...   
                double speed = (iSentLen + iReadLen) / (ts1.TotalSeconds + ts2.TotalSeconds) / 1024;
                _netLogger.Info("网络带宽：" + speed.ToString("#.##") + " KB/秒");
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                //低于500KB/秒  网速过慢
                if (speed <= 500)
                {
                    result = Resources.PoorText ?? "";
                }
                else if (speed > 500)
                {
                    result = Resources.GoodText ?? "";
                }
            }
            catch (Exception ex)
            {
                result = Resources.UnavailableText ?? "";
                _netLogger.Error("网络稳定性检查Error:" + ex.Message);
            }
            return result;
        }
    }
}
