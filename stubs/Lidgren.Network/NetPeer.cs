// Stand-in for Lidgren.Network: the peers. One UDP datagram per message; its first byte marks
// connect (answered by the server), disconnect or data. Delivery methods all send one datagram.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
    public enum NetIncomingMessageType
    {
        StatusChanged,
        Data
    }

    public enum NetConnectionStatus
    {
        Connected,
        Disconnected
    }

    public class NetPeerConfiguration
    {
        /// <summary>
        /// The app identifier is dropped, so any peer speaking this datagram format can connect,
        /// whereas Lidgren rejects a handshake whose identifier differs.
        /// </summary>
        public NetPeerConfiguration(string appIdentifier) {}

        public int Port { get; set; }
    }

    public class NetConnection
    {
        internal NetConnection(IPEndPoint remoteEndPoint) { RemoteEndPoint = remoteEndPoint; }

        public IPEndPoint RemoteEndPoint { get; private set; }
    }

    public abstract class NetPeer
    {
        internal const byte ConnectByte = 1, DisconnectByte = 2, DataByte = 3;

        readonly NetPeerConfiguration m_Configuration;
        /// <summary>
        /// There are no heartbeats or timeouts here, so a peer that disappears without sending a
        /// disconnect datagram stays in this list, whereas Lidgren drops a connection once its
        /// timeout passes.
        /// </summary>
        readonly List<NetConnection> m_Connections = new List<NetConnection>();
        readonly Queue<NetIncomingMessage> m_Received = new Queue<NetIncomingMessage>();
        Socket m_Socket;

        protected NetPeer(NetPeerConfiguration config) { m_Configuration = config; }

        public List<NetConnection> Connections { get { lock (m_Connections) return new List<NetConnection>(m_Connections); } }
        public int ConnectionsCount { get { lock (m_Connections) return m_Connections.Count; } }

        public void Start()
        {
            m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            m_Socket.Bind(new IPEndPoint(IPAddress.Any, m_Configuration.Port));
            Thread receiver = new Thread(Receive);
            receiver.IsBackground = true;
            receiver.Start();
        }

        public void Shutdown(string bye)
        {
            foreach (NetConnection connection in Connections)
                Send(DisconnectByte, null, connection.RemoteEndPoint);
            lock (m_Connections)
                m_Connections.Clear();
            m_Socket.Close();
        }

        public NetOutgoingMessage CreateMessage() { return new NetOutgoingMessage(); }

        public NetIncomingMessage ReadMessage()
        {
            lock (m_Received)
                return m_Received.Count > 0 ? m_Received.Dequeue() : null;
        }

        internal void Send(byte kind, NetOutgoingMessage message, IPEndPoint recipient)
        {
            byte[] data = new byte[] { kind };
            if (message != null)
                data = data.Concat(message.ToArray()).ToArray();
            m_Socket.SendTo(data, recipient);
        }

        void Receive()
        {
            byte[] buffer = new byte[65536];
            while (true)
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = m_Socket.ReceiveFrom(buffer, ref from);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                if (length == 0)
                    continue;

                NetConnection connection;
                lock (m_Connections)
                    connection = m_Connections.FirstOrDefault(c => c.RemoteEndPoint.Equals(from));

                if (buffer[0] == ConnectByte && connection == null)
                {
                    connection = new NetConnection((IPEndPoint)from);
                    lock (m_Connections)
                        m_Connections.Add(connection);
                    if (this is NetServer)
                        Send(ConnectByte, null, connection.RemoteEndPoint);
                    Enqueue(NetIncomingMessageType.StatusChanged, StatusData(NetConnectionStatus.Connected, "Connected"), connection);
                }
                else if (buffer[0] == DisconnectByte && connection != null)
                {
                    lock (m_Connections)
                        m_Connections.Remove(connection);
                    Enqueue(NetIncomingMessageType.StatusChanged, StatusData(NetConnectionStatus.Disconnected, "Disconnected"), connection);
                }
                else if (buffer[0] == DataByte && connection != null)
                {
                    byte[] data = new byte[length - 1];
                    Array.Copy(buffer, 1, data, 0, data.Length);
                    Enqueue(NetIncomingMessageType.Data, data, connection);
                }
            }
        }

        static byte[] StatusData(NetConnectionStatus status, string reason)
        {
            NetOutgoingMessage message = new NetOutgoingMessage();
            message.Write((byte)status);
            message.Write(reason);
            return message.ToArray();
        }

        void Enqueue(NetIncomingMessageType type, byte[] data, NetConnection sender)
        {
            lock (m_Received)
                m_Received.Enqueue(new NetIncomingMessage(data) { MessageType = type, SenderConnection = sender });
        }
    }

    public class NetServer : NetPeer
    {
        public NetServer(NetPeerConfiguration config) : base(config) {}

        public void SendMessage(NetOutgoingMessage message, IList<NetConnection> recipients, NetDeliveryMethod method, int sequenceChannel)
        {
            // The delivery method and sequence channel are ignored, so a reliable message goes out
            // as one unacknowledged datagram that can be lost or reordered, whereas Lidgren
            // resends reliable messages until they are acknowledged.
            foreach (NetConnection recipient in recipients)
                Send(DataByte, message, recipient.RemoteEndPoint);
        }
    }

    public class NetClient : NetPeer
    {
        public NetClient(NetPeerConfiguration config) : base(config) {}

        /// <summary>
        /// Connect returns nothing here, where Lidgren returns the new NetConnection; the
        /// connection appears only once the server's answer is received.
        /// </summary>
        public void Connect(string host, int port)
        {
            IPAddress address = Dns.GetHostAddresses(host).First(a => a.AddressFamily == AddressFamily.InterNetwork);
            Send(ConnectByte, null, new IPEndPoint(address, port));
        }
    }
}
