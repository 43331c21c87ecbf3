/*
 * Defines the sequential layout read from a shared-memory page and three fetchers that differ only
 * in the page name they hand to the base class's Start(sbyte*).
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DataReaders
{
  [StructLayout(LayoutKind.Sequential)]
  public unsafe struct SimBinData
  {
    public float maxEngineRPMradians;
    public float engineRPMradians;
    public int gear;
    public float speedMetersPerSecond;
    public float fuelCapacity;
    public float fuelLeft;
    public float currentLapTime;
    public float lastLapTime;
    public float bestLapTime;
    public int lapsCompleted;
    public int lapsTotal;
    public int racePosition;
    public int numCars;
    public float oilTemp;
    public float waterTemp;
    public fixed float tyreTempLeft[4];
    public fixed float tyreTempCenter[4];
    public fixed float tyreTempRight[4];
  }

  public class GTR2DataFetcher : SimBinLegacyDataFetcher
  {
    unsafe public override bool Start()
    {
      // The trailing \0 makes the ASCII bytes a NUL-terminated string; fixed pins the array so the
      // pointer stays valid for the duration of the Start call.
      fixed (byte* name = Encoding.ASCII.GetBytes("$gtr2$\0"))
        return Start((sbyte*)name);
    }
  }

  public class GTLDataFetcher : SimBinLegacyDataFetcher
  {
    unsafe public override bool Start()
    {
      fixed (byte* name = Encoding.ASCII.GetBytes("$gtl$\0"))
        return Start((sbyte*)name);
    }
  }

  public class RaceDataFetcher : SimBinLegacyDataFetcher
  {
    unsafe public override bool Start()
    {
      fixed (byte* name = Encoding.ASCII.GetBytes("$race07$\0"))
        return Start((sbyte*)name);
    }
  }
}
