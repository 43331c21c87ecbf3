using System;
using System.Net;
using System.Net.Sockets;

using Shared;

namespace DataReaders
{
  public unsafe struct OutGaugePack
  {
    public uint Time;
    public fixed sbyte Car[4];
    public ushort Flags;
    public byte Gear;
    public byte PLID;
    public float Speed;
    public float RPM;
    public float Turbo;
    public float EngTemp;
    public float Fuel;
    public float OilPressure;
    public float OilTemp;
    public uint DashLights;
    public uint ShowLights;
    public float Throttle;
    public float Brake;
    public float Clutch;
  }

  public class LFSDataFetcher : DataFetcherBase
  {
    public const int Port = 4444;

    const uint DL_FULLBEAM = 2;
    const uint DL_PITSPEED = 8;

    Socket m_socket;
    readonly byte[] m_packet = new byte[96];
    DateTime m_lastPacketTime = DateTime.MinValue;

    public override bool Start()
    {
      m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
      m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
      try
      {
        m_socket.Bind(new IPEndPoint(IPAddress.Any, Port));
      }
      catch (SocketException)
      {
        m_socket.Close();
        return false;
      }
      return true;
    }

    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      while (m_socket.Available > 0)
      {
        m_socket.Receive(m_packet);
        m_lastPacketTime = DateTime.UtcNow;
      }

      if ((DateTime.UtcNow - m_lastPacketTime).TotalSeconds > 2)
        return false;

      fixed (byte* packet = m_packet)
      {
        OutGaugePack* o = (OutGaugePack*)packet;

        dataRef.CarModel = new string(o->Car, 0, 4).TrimEnd('\0');
        dataRef.Gear = o->Gear - 1;
        dataRef.Rpm = (int)o->RPM;
        dataRef.MetersPerSecond = o->Speed;
        dataRef.Fuel = o->Fuel;
        dataRef.WaterTemp = o->EngTemp;
        dataRef.OilTemp = o->OilTemp;
        dataRef.Throttle = o->Throttle;
        dataRef.Brake = o->Brake;
        dataRef.Clutch = o->Clutch;
        dataRef.PitLimiterOn = (o->ShowLights & DL_PITSPEED) != 0;
        dataRef.Headlights = (o->ShowLights & DL_FULLBEAM) != 0;
      }

      return true;
    }

    public override void Dismiss()
    {
      m_socket.Close();
    }
  }
}
