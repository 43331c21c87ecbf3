/*
 * Runs a Lidgren NetServer on the configured port, with a background thread that drains incoming
 * messages and reports client connects and disconnects through the program's Output. The public
 * bRunning flag is shared by Start, Stop, the read loop and IsServerReady. Senders call
 * CreateMessage, fill the message, then call SendMessage, which broadcasts it to every current
 * connection.
 */
using Lidgren.Network;
using System.Threading;

namespace DashServer
{
    public class Server
    {
        NetServer m_NetServer;
        Thread m_ServerThread;

        public bool bRunning = false;

        public void Start()
        {
            NetPeerConfiguration config = new NetPeerConfiguration("DashPanel");
            // Read by name from the user settings; the value is 28000 unless a user value was
            // saved.
            config.Port = (int)Properties.Settings.Default["Port"];

            m_NetServer = new NetServer(config);
            m_NetServer.Start();
            bRunning = true;

            m_ServerThread = new Thread(ReadMessages);
            m_ServerThread.IsBackground = true;
            m_ServerThread.Name = "Server";
            m_ServerThread.Start();

            Output("Server started on port " + config.Port);
        }

        public void Stop()
        {
            bRunning = false;
            // Joining before Shutdown lets the read loop finish its last pass before the peer is
            // shut down; the join can wait for up to one 10 ms sleep.
            m_ServerThread.Join();
            m_NetServer.Shutdown("Server stopped");

            Output("Server stopped");
        }

        void ReadMessages()
        {
            while (bRunning)
            {
                NetIncomingMessage message;
                while ((message = m_NetServer.ReadMessage()) != null)
                {
                    if (message.MessageType == NetIncomingMessageType.StatusChanged)
                    {
                        NetConnectionStatus status = (NetConnectionStatus)message.ReadByte();
                        if (status == NetConnectionStatus.Connected)
                            DashServerProgram.Output("Client connected: " + message.SenderConnection.RemoteEndPoint, true);
                        else if (status == NetConnectionStatus.Disconnected)
                            DashServerProgram.Output("Client disconnected: " + message.SenderConnection.RemoteEndPoint, true);
                    }
                }
                Thread.Sleep(10);
            }
        }

        public NetOutgoingMessage CreateMessage()
        {
            return m_NetServer.CreateMessage();
        }

        public void SendMessage(ref NetOutgoingMessage message, NetDeliveryMethod method)
        {
            // With no connections the message is dropped; otherwise it goes to all connections on
            // sequence channel 0.
            if (m_NetServer.ConnectionsCount > 0)
                m_NetServer.SendMessage(message, m_NetServer.Connections, method, 0);
        }

        public void Output(string text)
        {
            DashServerProgram.Output(text, false);
        }
    }
}
