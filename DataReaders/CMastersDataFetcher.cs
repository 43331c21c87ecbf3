/*
 * Reads one UDP packet on port 20777 per update and copies its values into UpdateData and
 * WorkingData. Update returns false and leaves both structs untouched when ReceiveNewest reports
 * no packet. Otherwise it pins the received bytes, views them as a CMastersPacket and converts the
 * fields one by one.
 */
using Shared;

namespace DataReaders
{
  /// <summary>
  /// Every field, even gear, lap and position, is a four-byte float read in declaration order;
  /// Update truncates the counters to int.
  /// </summary>
  public unsafe struct CMastersPacket
  {
    public float time, lapTime, lapDistance, totalDistance;
    public float x, y, z;
    public float speed;
    public float xv, yv, zv;
    public float xr, yr, zr;
    public float xd, yd, zd;
    public fixed float susp_pos[4];
    public fixed float susp_vel[4];
    public fixed float wheel_speed[4];
    public float throttle, steer, brake, clutch, gear;
    public float gforce_lat, gforce_lon;
    public float lap, engineRate;
    public float sli_pro_native_support;
    public float car_position;
    public float kers_level, kers_max_level;
    public float drs;
    public float traction_control, anti_lock_brakes;
    public float fuel_in_tank, fuel_capacity;
    public float in_pits;
    public float sector, sector1_time, sector2_time;
    public fixed float brakes_temp[4];
    public fixed float wheels_pressure[4];
    public float team_info;
    public float total_laps;
    public float track_size;
    public float last_lap_time;
    public float max_rpm;
  }

  public class CMastersDataFetcher : UdpDataFetcher
  {
    public const int Port = 20777;

    public CMastersDataFetcher() : base(Port) {}

    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      if (!ReceiveNewest())
        return false;

      fixed (byte* packet = m_packet)
      {
        CMastersPacket* p = (CMastersPacket*)packet;

        dataRef.MetersPerSecond = p->speed;
        // Engine rate and max RPM are scaled by ten, so an engineRate of 750.0 gives an Rpm of
        // 7500.
        dataRef.Rpm = (int)(p->engineRate * 10);
        dataRef.MaxRPM = (int)(p->max_rpm * 10);
        // A gear value of 10 becomes -1; any other value is truncated, so 3.0 gives 3.
        dataRef.Gear = (p->gear == 10) ? -1 : (int)p->gear;

        dataRef.LapTimeCurrentF = p->lapTime;
        dataRef.lapTimePrevious = p->last_lap_time;
        dataRef.CompletedLaps = (int)p->lap;
        dataRef.TotalLaps = (int)p->total_laps;
        dataRef.Position = (int)p->car_position;
        dataRef.CurrentSector = (int)p->sector;

        dataRef.Fuel = p->fuel_in_tank;
        dataRef.FuelCapacity = p->fuel_capacity;
        // Any nonzero drs value maps to 2, and zero maps to 0.
        dataRef.DRS = (p->drs != 0) ? 2 : 0;
        dataRef.Throttle = p->throttle;
        dataRef.Brake = p->brake;
        dataRef.Clutch = p->clutch;
        dataRef.Steering = p->steer;

        // Array slots 0 to 3 are read as rear-left, rear-right, front-left and front-right, both
        // for the brakes here and for the pressures below.
        dataRef.BrakeTemp_RL = p->brakes_temp[0];
        dataRef.BrakeTemp_RR = p->brakes_temp[1];
        dataRef.BrakeTemp_FL = p->brakes_temp[2];
        dataRef.BrakeTemp_FR = p->brakes_temp[3];

        // Each pressure is scaled by 6.89476, so 25.0 gives about 172.37.
        dataRef.TyrePressure_RL = (float)(p->wheels_pressure[0]*6.89476);
        dataRef.TyrePressure_RR = (float)(p->wheels_pressure[1]*6.89476);
        dataRef.TyrePressure_FL = (float)(p->wheels_pressure[2]*6.89476);
        dataRef.TyrePressure_FR = (float)(p->wheels_pressure[3]*6.89476);

        workingDataRef.InPitLane = (p->in_pits != 0) ? 1 : 0;
        workingDataRef.TrackLength = p->track_size;
        workingDataRef.DistanceIntoLapMeters = p->lapDistance;
        // This is the fraction of the lap: 1500 m into a 5000 m track gives 0.3. A zero track_size
        // yields a non-finite float, not an exception.
        workingDataRef.DistanceIntoLap = p->lapDistance / p->track_size;
        // Always set to true; no packet field is consulted for lap validity.
        workingDataRef.LapValid = true;
      }

      return true;
    }
  }
}
