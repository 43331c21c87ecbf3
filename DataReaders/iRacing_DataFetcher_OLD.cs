/*
 * Reads a few iRacing telemetry variables through the SDK helpers in Module1. Start blocks until
 * the SDK first reports data ready. The first Update allocates a copy buffer of the size the
 * shared header reports and looks up variable offsets by name; every Update then refreshes the
 * buffer and reads values at those offsets. Dismiss frees the buffer and shuts the SDK down.
 */
using System;
using System.Threading;

using Shared;

namespace DataReaders
{
  public class iRacing_DataFetcher_OLD : DataFetcherBase
  {
    /// <summary>
    /// Local copy of one telemetry row; allocated on the first Update and freed in Dismiss.
    /// </summary>
    unsafe sbyte* g_data = null;
    Int32 g_nData = 0;
    Int32 rpmOffset;
    Int32 speedOffset;
    Int32 gearOffset;
    Int32 fuelOffset;
    Int32 currentLapTimeOffset;

    unsafe irsdk_varHeader *recevedData;

    unsafe public override bool Start()
    {
      // Polls every 100 ms with no time limit, so Start does not return until data is ready.
      if (!Module1.irsdk_waitForDataReady(16, g_data))
      {
        do
        {
          Thread.Sleep(100);

        }
        while (!Module1.irsdk_waitForDataReady(16, g_data));
      }
      return true;
    }

    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      // A null buffer marks the first Update after construction or Dismiss, which triggers setup.
      if (g_data == null)
      {
        g_nData = *(int*)((nint)Module1.irsdkHeader + 36); // irsdk_header.bufLen
        g_data = (sbyte*)Module1.@new((uint)g_nData);
        Module1.irsdkLastTickCount = int.MaxValue; // nothing copied yet: take the newest buffer
        rpmOffset = VarOffset("RPM");
        speedOffset = VarOffset("Speed");
        gearOffset = VarOffset("Gear");
        fuelOffset = VarOffset("FuelLevel");
        currentLapTimeOffset = VarOffset("LapCurrentLapTime");
      }

      // Refreshes g_data with the latest row; the connection check then decides whether the values
      // are usable.
      Module1.irsdk_waitForDataReady(16, g_data);
      if (!Module1.irsdk_isConnected())
        return false;

      // RPM is stored as a float and truncated to an integer.
      dataRef.Rpm = (Int32)(*(float*)(g_data + rpmOffset));
      dataRef.MetersPerSecond = *(float*)(g_data + speedOffset);
      dataRef.Gear = *(Int32*)(g_data + gearOffset);
      dataRef.Fuel = *(float*)(g_data + fuelOffset);
      dataRef.LapTimeCurrentF = *(float*)(g_data + currentLapTimeOffset);

      return true;
    }

    /// <summary>
    /// Passes the name as a null-terminated ASCII string, pinned for the length of the call.
    /// </summary>
    unsafe static Int32 VarOffset(string name)
    {
      fixed (byte* cName = System.Text.Encoding.ASCII.GetBytes(name + "\0"))
        return Module1.irsdk_varNameToOffset((sbyte*)cName);
    }

    unsafe public override void Dismiss()
    {
      if(g_data != null)
        Module1.delete(g_data);

      g_data = null;

      Module1.irsdk_shutdown();
      // Ends a one-millisecond timer resolution request made through the Windows multimedia timer
      // API.
      Module1.timeEndPeriod(1);
    }

    unsafe public iRacing_DataFetcher_OLD()
    {
      g_data = null;
      g_nData = 0;
    }
  }
}
