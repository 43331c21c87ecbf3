/*
 * Reads rFactor 2 telemetry from a named shared-memory block exposed by a plugin and fills
 * UpdateData and WorkingData, including per-driver lists sorted by race position. Start opens a
 * read-only view of the whole existing block, Update copies values straight across with little
 * conversion, and Dismiss releases the view and handle. Sector times come ready-made from the
 * block, so no sector history is kept between polls.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  public partial class rFactor2DataFetcher : DataFetcherBase
  {
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr hObject);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* MapViewOfFile(void* hFileMapping, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* OpenFileMapping(UInt32 dwDesiredAccess, bool bInheritHandle, string lpName);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe bool UnmapViewOfFile(void* lpBaseAddress);

    unsafe private void* fileHandle = null;
    unsafe private RF2Data* sharedData = null;

    int lastRecordedSector;
    int currSession;

    float[] OptimalLapSectors = { 0, 0, 0 };
    float[] BestLapSectors = { 0, 0, 0 };
    float[] LastLapSectors = { 0, 0, 0 };

    unsafe public override bool Start()
    {
      // Opens only a mapping that already exists, with FILE_MAP_READ (4); MapViewOfFile with a
      // size of 0 maps the whole block.
      fileHandle = OpenFileMapping(4, false, "$DashPanel_rFactor$");
      if (fileHandle == null)
        return false;

      sharedData = (RF2Data*)MapViewOfFile(fileHandle, 4, 0, 0, 0);
      if (sharedData == null)
      {
        CloseHandle((IntPtr)fileHandle);
        fileHandle = null;
      }
      return sharedData != null;
    }

    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      RF2Data* d = sharedData;
      int numVehicles = d->NumVehicles;
      // Zero vehicles means no session is running, so the poll reports no data.
      if (numVehicles == 0)
        return false;

      dataRef.MaxRPM = (int)d->MaxRpm;
      dataRef.Rpm = (int)d->Rpm;
      dataRef.Gear = d->Gear;
      dataRef.MetersPerSecond = d->Speed;
      dataRef.Fuel = d->Fuel;
      dataRef.FuelCapacity = d->FuelCapacity;

      dataRef.LapTimeCurrentF = d->LapTimeCurrent;
      dataRef.lapTimePrevious = d->LapTimeLast;
      dataRef.lapTimeBest = d->LapTimeBest;
      dataRef.CompletedLaps = d->CompletedLaps;
      dataRef.TotalLaps = d->TotalLaps;
      dataRef.Position = d->Position;
      dataRef.NumberOfCars = numVehicles;
      dataRef.SessionType = d->Session;
      dataRef.SessionTimeLeft = d->SessionTimeLeft;
      // The block's flag value is cast straight to FlagType, so its numbering must match that
      // enum.
      dataRef.Flag = (FlagType)d->Flag;
      dataRef.PitLimiterOn = (d->PitLimiter != 0);

      dataRef.OilTemp = d->OilTemp;
      dataRef.WaterTemp = d->WaterTemp;
      dataRef.AmbientTemperature = d->AmbientTemperature;
      dataRef.TrackTemperature = d->TrackTemperature;

      dataRef.TyreTemp_FL = d->TyreTemp[0];
      dataRef.TyreTemp_FR = d->TyreTemp[1];
      dataRef.TyreTemp_RL = d->TyreTemp[2];
      dataRef.TyreTemp_RR = d->TyreTemp[3];

      dataRef.TyrePressure_FL = d->TyrePressure[0];
      dataRef.TyrePressure_FR = d->TyrePressure[1];
      dataRef.TyrePressure_RL = d->TyrePressure[2];
      dataRef.TyrePressure_RR = d->TyrePressure[3];

      dataRef.BrakeTemp_FL = d->BrakeTemp[0];
      dataRef.BrakeTemp_FR = d->BrakeTemp[1];
      dataRef.BrakeTemp_RL = d->BrakeTemp[2];
      dataRef.BrakeTemp_RR = d->BrakeTemp[3];

      dataRef.Throttle = d->Throttle;
      dataRef.Brake = d->Brake;
      dataRef.Clutch = d->Clutch;
      dataRef.Steering = d->Steering;

      dataRef.CurrentSector = d->Sector;

      workingDataRef.InPitLane = d->InPitLane;
      workingDataRef.DistanceIntoLapMeters = d->LapDistance;
      // Divides metres by track length to get a 0-1 fraction of the lap.
      workingDataRef.DistanceIntoLap = d->LapDistance / d->TrackLength;
      workingDataRef.TrackLength = d->TrackLength;
      workingDataRef.LapValid = (d->LapValid != 0);

      // Copies the three sector times and the three player position components into arrays that
      // the caller must already have allocated with at least three slots.
      for (int i = 0; i < 3; i++)
      {
        workingDataRef.CurrentLapSectors[i] = d->CurrentLapSectors[i];
        workingDataRef.BestLapSectors[i] = d->BestLapSectors[i];
        workingDataRef.SessionBestLapSectors[i] = d->SessionBestLapSectors[i];
        workingDataRef.PlayerCoordinates[i] = d->PlayerPosition[i];
      }

      // Sorts vehicle indices by race place: Array.Sort reorders order alongside places, so places
      // {3, 1, 2} give order {1, 2, 0}.
      int[] places = new int[numVehicles];
      int[] order = new int[numVehicles];
      for (int i = 0; i < numVehicles; i++)
      {
        places[i] = d->Place[i];
        order[i] = i;
      }
      Array.Sort(places, order);

      float[] distances = new float[numVehicles];
      int[] laps = new int[numVehicles];
      // The list is rebuilt on every poll, in race order, from the front-runner back.
      workingDataRef.DriverInfoList.Clear();
      for (int x = 0; x < numVehicles; x++)
      {
        int i = order[x];
        workingDataRef.DriverInfoList.Add(new DriverInfo { BestLap = d->BestLap[i], DeltaFront = d->TimeBehindNext[i] });
        // Each car's lap distance is turned into a 0-1 fraction of the track.
        distances[x] = d->VehicleLapDistance[i] / d->TrackLength;
        laps[x] = d->LapsCompleted[i];
      }
      // Sizes are in bytes: 20 cars give 80 for both arrays, since float and int are each 4 bytes.
      dataRef.Driver_DistanceIntoLap_Size = numVehicles * sizeof(float);
      dataRef.Driver_DistanceIntoLap = distances;
      dataRef.Driver_CompletedLaps_Size = numVehicles * sizeof(int);
      dataRef.Driver_CompletedLaps = laps;

      return true;
    }

    unsafe public override void Dismiss()
    {
      UnmapViewOfFile(sharedData);
      CloseHandle((IntPtr)fileHandle);

      OptimalLapSectors = null;
      BestLapSectors = null;
      LastLapSectors = null;
    }
  }
}
