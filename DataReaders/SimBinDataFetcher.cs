/*
 * Reads RaceRoom-style telemetry from a fixed-size named shared-memory block and fills UpdateData
 * and WorkingData. A derived class calls Start with its map name, Update reinterprets the mapped
 * bytes as R3EData on each poll, and Dismiss releases the view and handle. Between polls, Update
 * remembers the last sector and a copy of the best sector times, so it can work out the split at
 * each sector change.
 */
using System;
using System.Runtime.InteropServices;

namespace DataReaders
{
  public abstract class SimBinDataFetcher : DataFetcherBase
  {
    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* MapViewOfFile(void* hFileMappingObject, UInt32 dwDesiredAccess,
              UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow,
              UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* CreateFileMapping(int hFile, void* lpAttributes, UInt32 flProtect,
                  UInt32 dwMaximumSizeHigh, UInt32 dwMaximumSizeLow, sbyte* lpName);


    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* UnmapViewOfFile(void* lpBaseAddress);

    [DllImport("kernel32.dll")]
    unsafe static extern bool CloseHandle(void* hObject);

    unsafe private void* hMapFile;
    unsafe private byte* mapFileBuffer;
    unsafe public bool Start(sbyte* fileName)
    {
      // Opens the named block, or creates it if it does not exist, as a pagefile-backed
      // PAGE_READWRITE mapping of 29292 bytes.
      hMapFile = CreateFileMapping(unchecked((int)0xFFFFFFFF), null, 0x04, 0, 29292, fileName);
      if (hMapFile == null) return false;
      // Maps a read-only (FILE_MAP_READ) view of the same size; if that fails, the handle is
      // closed and cleared so Start returns false with nothing left open.
      mapFileBuffer = (byte*)MapViewOfFile(hMapFile, 0x00000004, 0, 0, 29292);
      if (mapFileBuffer != null)
        return true;
      CloseHandle(hMapFile);
      hMapFile = null;
      return false;
    }
    int lastRecordedSector;
    /// <summary>
    /// Copy of the game's best sector times, taken at the previous sector change; -1 means none
    /// yet, which Split turns into a zero split.
    /// </summary>
    float[] BestLapSectors = { -1, -1, -1 };

    unsafe public override bool Update(ref Shared.UpdateData dataRef, ref Shared.WorkingData workingDataRef)
    {
      R3EData* ptr = (R3EData*)mapFileBuffer;
      // A max engine speed of zero or below means no car is loaded, so the poll reports no data.
      if (ptr->max_engine_rps <= 0.0f)
        return false;

      dataRef.MaxRPM = Shared.Conversions.RadiansToRpm(ptr->max_engine_rps);
      dataRef.Rpm = Shared.Conversions.RadiansToRpm(ptr->engine_rps);
      dataRef.Gear = ptr->gear;
      dataRef.MetersPerSecond = ptr->car_speed;
      dataRef.Fuel = ptr->fuel_left;
      dataRef.FuelCapacity = ptr->fuel_capacity;

      dataRef.LapTimeCurrentF = ptr->lap_time_current_self;
      dataRef.lapTimePrevious = ptr->lap_time_previous_self;
      dataRef.lapTimeBest = ptr->lap_time_best_self;
      dataRef.TotalLaps = ptr->number_of_laps;
      dataRef.CompletedLaps = ptr->completed_laps;
      dataRef.Position = ptr->position;
      dataRef.SessionType = ptr->session_type;
      dataRef.SessionTimeLeft = ptr->session_time_remaining;

      // When several flags are set, black wins over yellow, yellow over blue, and blue over white.
      if (ptr->flag_black == 1)
        dataRef.Flag = Shared.FlagType.Black;
      else if (ptr->flag_yellow == 1)
        dataRef.Flag = Shared.FlagType.Yellow;
      else if (ptr->flag_blue == 1)
        dataRef.Flag = Shared.FlagType.Blue;
      else if (ptr->flag_white == 1)
        dataRef.Flag = Shared.FlagType.White;
      else
        dataRef.Flag = Shared.FlagType.None;

      dataRef.OilTemp = ptr->engine_oil_temp;
      dataRef.WaterTemp = ptr->engine_water_temp;

      // Each corner averages three readings, taken from groups six apart in the array; for
      // example, 80, 90 and 100 give 90.
      dataRef.TyreTemp_FL = (ptr->tire_temp[0] + ptr->tire_temp[1] + ptr->tire_temp[2]) / 3.0f;
      dataRef.TyreTemp_FR = (ptr->tire_temp[6] + ptr->tire_temp[7] + ptr->tire_temp[8]) / 3.0f;
      dataRef.TyreTemp_RL = (ptr->tire_temp[12] + ptr->tire_temp[13] + ptr->tire_temp[14]) / 3.0f;
      dataRef.TyreTemp_RR = (ptr->tire_temp[18] + ptr->tire_temp[19] + ptr->tire_temp[20]) / 3.0f;

      dataRef.TyrePressure_FL = ptr->tire_pressure[0];
      dataRef.TyrePressure_FR = ptr->tire_pressure[1];
      dataRef.TyrePressure_RL = ptr->tire_pressure[2];
      dataRef.TyrePressure_RR = ptr->tire_pressure[3];

      // Brake temperatures are read from every fourth entry.
      dataRef.BrakeTemp_FL = ptr->brake_temp[0];
      dataRef.BrakeTemp_FR = ptr->brake_temp[4];
      dataRef.BrakeTemp_RL = ptr->brake_temp[8];
      dataRef.BrakeTemp_RR = ptr->brake_temp[12];

      dataRef.Throttle = ptr->throttle;
      dataRef.Brake = ptr->brake;
      dataRef.Clutch = ptr->clutch;
      dataRef.Steering = ptr->steer_input_raw;

      dataRef.DRS = ptr->drs_available;
      if (ptr->drs_engaged == 1) dataRef.DRS = 2;
      dataRef.DRSNum = ptr->drs_num_activations_left;
      dataRef.PTP = ptr->push_to_pass_available;
      if (ptr->push_to_pass_engaged == 1) dataRef.PTP = 2;
      dataRef.PTPNum = ptr->push_to_pass_amount_left;
      dataRef.PitLimiterOn = (ptr->pit_limiter == 1);

      // The game counts sectors from 1; this converts to 0-based.
      int currSector = ptr->track_sector - 1;
      if (lastRecordedSector != currSector)
      {
        lastRecordedSector = currSector;

        // Entering sector 0 means a lap just ended, so the last lap's third sector is compared
        // with the cached best, taken before this lap could have updated the game's live best.
        if (currSector == 0)
          dataRef.SplitTimePB = Split(ptr->sector_time_previous_self[2], BestLapSectors[2]);
        else if (currSector > 0)
          dataRef.SplitTimePB = Split(ptr->sector_time_current_self[currSector - 1], ptr->sector_time_best_self[currSector - 1]);

        // Refreshes the cache after the split is worked out, ready for the next sector change.
        for (int i = 0; i < 3; i++)
          BestLapSectors[i] = ptr->sector_time_best_self[i];
      }
      // SplitTimePB is written only at a sector change; on other polls the caller's value stays as
      // it is.
      dataRef.CurrentSector = currSector;

      workingDataRef.InPitLane = ptr->in_pitlane;
      workingDataRef.DistanceIntoLap = ptr->lap_distance_fraction;
      workingDataRef.DistanceIntoLapMeters = ptr->lap_distance;
      workingDataRef.TrackLength = ptr->layout_length;
      workingDataRef.LapValid = (ptr->current_lap_valid == 1);

      return true;
    }

    /// <summary>
    /// Gives the difference only when both times are positive: 31.2 against a best of 30.9 gives
    /// 0.3, and any zero or -1 input gives 0.
    /// </summary>
    static float Split(float sectorTime, float bestSectorTime)
    {
      if (sectorTime > 0.0f && bestSectorTime > 0.0f)
        return sectorTime - bestSectorTime;
      return 0.0f;
    }

    unsafe public override void Dismiss()
    {
      UnmapViewOfFile(mapFileBuffer);
      CloseHandle(hMapFile);
    }
  }
}
