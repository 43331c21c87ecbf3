/*
 * Reads UDP packets on port 4444 as OutGaugePack and copies the gauge values into UpdateData. When
 * ReceiveNewest finds no packet, Update returns false and changes nothing.
 */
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

  public class LFSDataFetcher : UdpDataFetcher
  {
    public const int Port = 4444;

    /// <summary>
    /// These are bit masks tested against ShowLights; a value of 10 sets both bits, turning on
    /// Headlights and PitLimiterOn.
    /// </summary>
    const uint DL_FULLBEAM = 2;
    const uint DL_PITSPEED = 8;

    public LFSDataFetcher() : base(Port) {}

    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      if (!ReceiveNewest())
        return false;

      fixed (byte* packet = m_packet)
      {
        OutGaugePack* o = (OutGaugePack*)packet;

        // The four signed bytes are decoded as a string and trailing NUL bytes are trimmed, so a
        // three-letter code padded with one zero yields three characters.
        dataRef.CarModel = new string(o->Car, 0, 4).TrimEnd('\0');
        // The gear byte is shifted down by one: 0 gives -1, 1 gives 0, and 2 gives 1.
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
  }
}
