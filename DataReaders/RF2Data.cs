/*
 * Lays out one sequential struct of floats, ints and fixed arrays matching a block read from
 * shared memory: first the player's car, lap and session values, then per-vehicle tables. Every
 * field is 4 bytes wide, so sequential layout adds no padding and offsets are plain running sums.
 */
using System.Runtime.InteropServices;

namespace DataReaders
{
  [StructLayout(LayoutKind.Sequential)]
  public unsafe struct RF2Data
  {
    public float Rpm;
    public float MaxRpm;
    public int Gear;
    public float Speed;
    public float Fuel;
    public float FuelCapacity;
    public float LapTimeCurrent;
    public float LapTimeLast;
    public float LapTimeBest;
    public int CompletedLaps;
    public int TotalLaps;
    public int Position;
    public int Session;
    public float SessionTimeLeft;
    public int Flag;
    public int InPitLane;
    public int PitLimiter;
    public float OilTemp;
    public float WaterTemp;
    public float AmbientTemperature;
    public float TrackTemperature;
    public fixed float TyreTemp[4];
    public fixed float TyrePressure[4];
    public fixed float BrakeTemp[4];
    public float Throttle;
    public float Brake;
    public float Clutch;
    public float Steering;
    public int Sector;
    public float LapDistance;
    public float TrackLength;
    public int LapValid;
    public fixed float PlayerPosition[3];
    public fixed float CurrentLapSectors[3];
    public fixed float BestLapSectors[3];
    public fixed float SessionBestLapSectors[3];

    /// <summary>
    /// Each per-vehicle table has 64 slots whatever NumVehicles holds.
    /// </summary>
    public int NumVehicles;
    public fixed int Place[64];
    public fixed float BestLap[64];
    public fixed float TimeBehindNext[64];
    public fixed int LapsCompleted[64];
    public fixed float VehicleLapDistance[64];
  }
}
