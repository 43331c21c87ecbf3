using System;
using System.Net;
using System.Net.Sockets;

namespace DataReaders
{
  // The games that send their telemetry as UDP packets to a port of this machine.
  public abstract class UdpDataFetcher : DataFetcherBase
  {
    Socket m_socket;
    protected readonly byte[] m_packet = new byte[2048];
    DateTime m_lastPacketTime = DateTime.MinValue;
    readonly int m_port;

    protected UdpDataFetcher(int port)
    {
      m_port = port;
    }

    public override bool Start()
    {
      m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
      // With address reuse off, Bind fails and Start returns false while another socket holds the
      // port.
      m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
      try
      {
        m_socket.Bind(new IPEndPoint(IPAddress.Any, m_port));
      }
      catch (SocketException)
      {
        m_socket.Close();
        return false;
      }
      return true;
    }

    // Keeps the newest packet in m_packet; false when none has come for a while.
    protected bool ReceiveNewest()
    {
      // Drains every queued datagram. Only the last stays in m_packet.
      while (m_socket.Available > 0)
      {
        m_socket.Receive(m_packet);
        m_lastPacketTime = DateTime.UtcNow;
      }

      // Two seconds without a packet counts as no data. Starting at MinValue keeps this false
      // until the first packet.
      return (DateTime.UtcNow - m_lastPacketTime).TotalSeconds <= 2;
    }

    public override void Dismiss()
    {
      m_socket.Close();
    }
  }
}
