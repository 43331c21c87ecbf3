/*
 * Reads the older SimBin telemetry layout from a 180-byte named shared-memory block. A derived
 * class calls Start with its map name, Update copies engine, lap, position, temperature and fuel
 * values into UpdateData whenever a car is present, and Dismiss releases the view and handle. No
 * state is kept between polls.
 */
using System;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  public abstract class SimBinLegacyDataFetcher : DataFetcherBase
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
      // Opens the named block, or creates it if missing, as a pagefile-backed mapping, then maps a
      // read-only view of the same 180 bytes; if the view fails, the handle is closed.
      hMapFile = CreateFileMapping(unchecked((int)0xFFFFFFFF), null, 0x04, 0, 180, fileName);
      if (hMapFile == null) return false;
      mapFileBuffer = (byte*)MapViewOfFile(hMapFile, 0x00000004, 0, 0, 180);
      if (mapFileBuffer != null)
        return true;
      CloseHandle(hMapFile);
      hMapFile = null;
      return false;
    }
    unsafe public override bool Update(ref Shared.UpdateData dataRef, ref Shared.WorkingData workingDataRef)
    {
      SimBinData* ptr = (SimBinData*)mapFileBuffer;
      float maxRPM = ptr->maxEngineRPMradians;
      // A max RPM of -1 or 0 means no car is loaded, so nothing is written and the poll reports no
      // data.
      if (maxRPM != -1 && maxRPM != 0.0f) //Update Data
      {
        dataRef.MaxRPM = Shared.Conversions.RadiansToRpm(maxRPM);
        dataRef.FuelCapacity = ptr->fuelCapacity;
        dataRef.Gear = ptr->gear;
        dataRef.Rpm = Shared.Conversions.RadiansToRpm(ptr->engineRPMradians);
        dataRef.MetersPerSecond = ptr->speedMetersPerSecond;
        dataRef.Fuel = ptr->fuelLeft;
        dataRef.LapTimeCurrentF = ptr->currentLapTime;
        dataRef.lapTimePrevious = ptr->lastLapTime;
        dataRef.lapTimeBest = ptr->bestLapTime;
        dataRef.TotalLaps = ptr->lapsTotal;
        dataRef.CompletedLaps = ptr->lapsCompleted;
        dataRef.Position = ptr->racePosition;
        dataRef.NumberOfCars = ptr->numCars;
        // This layout carries no session type, so it is always reported as unknown.
        dataRef.SessionType = -1;

        dataRef.OilTemp = ptr->oilTemp;
        dataRef.WaterTemp = ptr->waterTemp;

        // Averages the left, centre and right readings of each tyre: 80, 90 and 100 give 90.
        dataRef.TyreTemp_FL = (ptr->tyreTempLeft[0] + ptr->tyreTempCenter[0] + ptr->tyreTempRight[0]) / 3.0f;
        dataRef.TyreTemp_FR = (ptr->tyreTempLeft[1] + ptr->tyreTempCenter[1] + ptr->tyreTempRight[1]) / 3.0f;
        dataRef.TyreTemp_RL = (ptr->tyreTempLeft[2] + ptr->tyreTempCenter[2] + ptr->tyreTempRight[2]) / 3.0f;
        dataRef.TyreTemp_RR = (ptr->tyreTempLeft[3] + ptr->tyreTempCenter[3] + ptr->tyreTempRight[3]) / 3.0f;

        return true;
      }
      else
        return false;
    }

    unsafe public override void Dismiss()
    {
      UnmapViewOfFile(mapFileBuffer);
      CloseHandle(hMapFile);
    }
  }
}
