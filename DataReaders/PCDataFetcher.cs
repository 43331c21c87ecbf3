/*
 * Reads Project CARS-style telemetry from an existing named shared-memory block and turns it into
 * UpdateData and WorkingData. Start opens a read-only view of the whole block, Update fills the
 * outputs from the block and from the viewed participant's entry, and Dismiss releases both.
 * Update also keeps 1-based sector times between polls so it can keep a running split in seconds
 * against the best lap of the current session.
 */
using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  public partial class PCDataFetcher : DataFetcherBase
  {
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr hObject);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* MapViewOfFile(void* hFileMappingObject, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* OpenFileMapping(UInt32 dwDesiredAccess, bool bInheritHandle, string lpName);

    [DllImport("Kernel32.dll", SetLastError = true)]
    unsafe static extern void* UnmapViewOfFile(void* lpBaseAddress);

    /// <summary>
    /// The handle from OpenFileMapping; closed in Dismiss, or in Start if the view fails.
    /// </summary>
    unsafe private void* fileHandle = null;
    unsafe private pCARS_SharedMemory* sharedData = null;

    int lastRecordedSector;
    int currSession;
    /// <summary>
    /// Running difference in seconds from the best lap, summed over the sectors completed on this
    /// lap.
    /// </summary>
    float runningSplit;

    /// <summary>
    /// Indexed by 1-based sector number; slot 0 is never written, and 0 means no time recorded yet.
    /// </summary>
    float[] BestLapSectors = { 0, 0, 0, 0 };
    float[] LastLapSectors = { 0, 0, 0, 0 };

    unsafe public override bool Start()
    {
      // Opens a mapping the game has already created, with FILE_MAP_READ (4); a size of 0 in
      // MapViewOfFile maps the whole block.
      fileHandle = OpenFileMapping(4, false, "$pcars$");
      if (fileHandle == null)
        return false;

      sharedData = (pCARS_SharedMemory*)MapViewOfFile(fileHandle, 4, 0, 0, 0);
      if (sharedData == null)
      {
        CloseHandle((IntPtr)fileHandle);
        fileHandle = null;
      }
      return sharedData != null;
    }

    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      pCARS_SharedMemory* s = sharedData;
      // Game states below 2, or no viewed participant, count as no data this poll.
      if (s->mGameState < 2 || s->mViewedParticipantIndex < 0)
        return false;

      // Steps the participant array pointer to the entry of the car being viewed.
      pCARS_ParticipantInfo* player = (pCARS_ParticipantInfo*)s->mParticipantInfo + s->mViewedParticipantIndex;

      dataRef.MaxRPM = (int)s->mMaxRPM;
      dataRef.Rpm = (int)s->mRpm;
      dataRef.Gear = s->mGear;
      dataRef.MetersPerSecond = s->mSpeed;
      dataRef.FuelCapacity = s->mFuelCapacity;
      // Fuel level is a fraction of capacity: 0.5 with a 100-litre tank gives 50.
      dataRef.Fuel = s->mFuelLevel * s->mFuelCapacity;
      dataRef.CarModel = new string(s->mCarName);

      dataRef.Throttle = s->mThrottle;
      dataRef.Brake = s->mBrake;
      dataRef.Clutch = s->mClutch;
      dataRef.Steering = s->mSteering;

      // Car flags are a bitmask: bit value 8 is the pit limiter and bit value 1 is the headlights.
      dataRef.PitLimiterOn = (s->mCarFlags & 8) != 0;
      dataRef.Headlights = (s->mCarFlags & 1) != 0;

      dataRef.OilTemp = s->mOilTempCelsius;
      dataRef.WaterTemp = s->mWaterTempCelsius;
      dataRef.AmbientTemperature = s->mAmbientTemperature;
      dataRef.TrackTemperature = s->mTrackTemperature;

      dataRef.TyreTemp_FL = s->mTyreTemp[0];
      dataRef.TyreTemp_FR = s->mTyreTemp[1];
      dataRef.TyreTemp_RL = s->mTyreTemp[2];
      dataRef.TyreTemp_RR = s->mTyreTemp[3];

      dataRef.BrakeTemp_FL = s->mBrakeTempCelsius[0];
      dataRef.BrakeTemp_FR = s->mBrakeTempCelsius[1];
      dataRef.BrakeTemp_RL = s->mBrakeTempCelsius[2];
      dataRef.BrakeTemp_RR = s->mBrakeTempCelsius[3];

      dataRef.LapTimeCurrentF = s->mCurrentTime;
      dataRef.lapTimePrevious = s->mLastLapTime;
      dataRef.lapTimeBest = s->mBestLapTime;
      dataRef.TotalLaps = (int)s->mLapsInEvent;
      dataRef.CompletedLaps = (int)player->mLapsCompleted;
      dataRef.Position = (int)player->mRacePosition;
      dataRef.NumberOfCars = s->mNumParticipants;
      dataRef.SessionTimeLeft = s->mEventTimeRemaining;

      // Folds the game's session states into the shared codes 0, 1 and 2; unknown states become
      // -1.
      switch (s->mSessionState)
      {
        case 1:
        case 2:
        case 6:
          dataRef.SessionType = 0;
          break;
        case 3:
          dataRef.SessionType = 1;
          break;
        case 4:
        case 5:
          dataRef.SessionType = 2;
          break;
        default:
          dataRef.SessionType = -1;
          break;
      }

      // Raw 2 becomes Blue, 3 White, 4 or 5 Yellow, and 6 Black; anything else becomes None.
      switch (s->mHighestFlagColour)
      {
        case 2:
          dataRef.Flag = FlagType.Blue;
          break;
        case 3:
          dataRef.Flag = FlagType.White;
          break;
        case 4:
        case 5:
          dataRef.Flag = FlagType.Yellow;
          break;
        case 6:
          dataRef.Flag = FlagType.Black;
          break;
        default:
          dataRef.Flag = FlagType.None;
          break;
      }

      // Any change of session state clears the split and sector history.
      if (currSession != (int)s->mSessionState)
      {
        currSession = (int)s->mSessionState;
        lastRecordedSector = 0;
        runningSplit = 0;
        for (int i = 0; i < 4; i++)
        {
          BestLapSectors[i] = 0;
          LastLapSectors[i] = 0;
        }
      }

      int currSector = (int)player->mCurrentSector;
      if (lastRecordedSector != currSector)
      {
        lastRecordedSector = currSector;

        // The sector just finished is the one before the current one, with sector 1 wrapping back
        // to sector 3; a current sector of 0 gives -1, which the next check skips.
        int iSectorToCheck = (currSector == 1) ? 3 : currSector - 1;
        // Slot 0 is a placeholder so the array can be indexed by 1-based sector number.
        float[] sectorTimes = { 0, s->mCurrentSector1Time, s->mCurrentSector2Time, s->mCurrentSector3Time };
        if (iSectorToCheck > 0 && sectorTimes[iSectorToCheck] > 0)
        {
          LastLapSectors[iSectorToCheck] = sectorTimes[iSectorToCheck];

          // Finishing sector 1 starts a new lap's split.
          if (iSectorToCheck == 1)
            runningSplit = 0;

          // For example, a best of 30.4 and a last of 30.9 adds 0.5 s.
          if (BestLapSectors[iSectorToCheck] > 0)
            runningSplit += LastLapSectors[iSectorToCheck] - BestLapSectors[iSectorToCheck];

          // The lap just completed becomes the reference when the game's last lap time equals its
          // best lap time.
          if (iSectorToCheck == 3 && s->mLastLapTime == s->mBestLapTime)
          {
            for (int i = 1; i < 4; i++)
              BestLapSectors[i] = LastLapSectors[i];
          }
        }
      }

      // The game counts sectors from 1; the output counts from 0.
      dataRef.CurrentSector = currSector - 1;
      dataRef.SplitTimePB = runningSplit;

      workingDataRef.InPitLane = (s->mPitMode != 0) ? 1 : 0;
      workingDataRef.DistanceIntoLapMeters = player->mCurrentLapDistance;
      // Lap distance in metres divided by track length gives a 0-1 fraction of the lap.
      workingDataRef.DistanceIntoLap = player->mCurrentLapDistance / s->mTrackLength;
      workingDataRef.TrackLength = s->mTrackLength;
      workingDataRef.LapValid = (s->mLapInvalidated == 0);

      return true;
    }

    unsafe public override void Dismiss()
    {
      BestLapSectors = null;
      LastLapSectors = null;

      UnmapViewOfFile(sharedData);
      CloseHandle((IntPtr)fileHandle);
    }
  }
}
