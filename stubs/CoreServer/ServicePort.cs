// Stand-in Core Server (CoreServer.exe): the server's one service port. On .NET the services of a
// process share a net.tcp port; Mono's TCP transport gives every endpoint a listener of its own,
// so each service listens on a loopback port of its own and this class passes each connection of
// the server's port on to the service that the Via of its net.tcp preamble names.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Obvilix.Console.Common;

namespace Obvilix.Server.CoreServer
{
    /// <summary>
    /// Accepts the consoles' connections on 127.0.0.1:port and joins each to the loopback port of
    /// its service ("/Name.svc").
    /// </summary>
    internal class ServicePort
    {
        #region Fields

        private static readonly Tracing s_tracer = new Tracing("CoreServer", "ServicePort");

        private readonly TcpListener m_listener;
        private readonly Dictionary<string, int> m_services = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Construction

        /// <summary>
        /// Listens at once, so that no service's port found by Add can be the server's port;
        /// connections wait until Start.
        /// </summary>
        public ServicePort(int port)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
        }

        #endregion

        #region Methods

        /// <summary>
        /// A free loopback port for a service named by its path ("/Name.svc").
        /// </summary>
        public int Add(string path)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            m_services[path] = port;
            return port;
        }

        public void Start()
        {
            Accept();
        }

        public void Stop()
        {
            m_listener.Stop();
        }

        private async void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await m_listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Join(client);
            }
        }

        /// <summary>
        /// Reads the preamble up to its Via record, connects to the Via's service and passes the
        /// bytes on both ways until either side closes.
        /// </summary>
        private async void Join(TcpClient client)
        {
            try
            {
                using (client)
                using (TcpClient service = new TcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    MemoryStream preamble = new MemoryStream();
                    BinaryReader reader = new BinaryReader(new TeeStream(stream, preamble), Encoding.UTF8);
                    string via = null;
                    while (null == via)
                    {
                        switch (reader.ReadByte())
                        {
                            case 0:
                                reader.ReadBytes(2);
                                break;
                            case 1:
                                reader.ReadByte();
                                break;
                            case 2:
                                via = reader.ReadString();
                                break;
                            default:
                                throw new InvalidDataException("A connection without a net.tcp preamble.");
                        }
                    }
                    await service.ConnectAsync(IPAddress.Loopback, m_services[new Uri(via).AbsolutePath]);
                    NetworkStream target = service.GetStream();
                    await target.WriteAsync(preamble.ToArray(), 0, (int)preamble.Length);
                    await Task.WhenAny(stream.CopyToAsync(target), target.CopyToAsync(stream));
                }
            }
            catch (Exception e)
            {
                s_tracer.Trace("A connection to the service port ended: " + e.Message);
            }
        }

        #endregion

        #region TeeStream

        /// <summary>
        /// Reads from a stream and keeps a copy of what it read.
        /// </summary>
        private class TeeStream : Stream
        {
            private readonly Stream m_source;
            private readonly Stream m_copy;

            public TeeStream(Stream source, Stream copy)
            {
                m_source = source;
                m_copy = copy;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                int read = m_source.Read(buffer, offset, count);
                m_copy.Write(buffer, offset, read);
                return read;
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
            public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        }

        #endregion
    }
}
