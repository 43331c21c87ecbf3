/*
 * Reads Assetto Corsa-style telemetry from three named shared-memory pages (physics, graphics,
 * static) and turns them into the program's UpdateData and WorkingData on each poll. Start maps
 * all three pages and resets the sector tables, Update casts the mapped bytes to page structs, and
 * Dismiss unmaps them. Between calls, Update keeps per-session sector times so it can report a
 * running split against the best lap, and it tracks the highest RPM seen when the static page
 * reports no maximum. When bRecordData is set, every Update also appends the raw bytes of each
 * page to output files.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;

using Shared;

namespace DataReaders
{
  /// <summary>
  /// The shared contract for every fetcher: call Start once and continue only if it returns true,
  /// call Update on each poll (false means no usable data this time), and call Dismiss once to
  /// release the mapping.
  /// </summary>
  public abstract class DataFetcherBase
  {
    public abstract bool Start();
    public abstract bool Update(ref Shared.UpdateData dataRef, ref Shared.WorkingData workingDataRef);
    public abstract void Dismiss();
  }

  /// <summary>
  /// Holds one mapping's handle and view pointer. It is a class, so MapPage can fill in the fields
  /// of the instance it is passed.
  /// </summary>
  public class SMElement
  {
    unsafe public void* hMapFile;
    unsafe public byte* mapFileBuffer;
  }

  public partial class ACDataFetcher : DataFetcherBase
  {
    [DllImport("kernel32.dll")]
    static extern bool CloseHandle(IntPtr hObject);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* MapViewOfFile(void* hFileMappingObject, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh, UInt32 dwFileOffsetLow, UInt32 dwNumberOfBytesToMap);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* CreateFileMapping(int hFile, void* lpAttributes, UInt32 flProtect, UInt32 dwMaximumSizeHigh, UInt32 dwMaximumSizeLow, string lpName);

    [DllImport("Kernel32.dll", SetLastError = true)]
    static extern unsafe void* UnmapViewOfFile(void* lpBaseAddress);

    /// <summary>
    /// Car model last seen by Update; a change resets maxReadRPM.
    /// </summary>
    string currCarModel;
    /// <summary>
    /// Highest RPM observed for the current car and session, used only when the static page gives a
    /// max RPM of zero.
    /// </summary>
    int maxReadRPM;

    /// <summary>
    /// Sector index already handled, so each sector completion is processed only once; -1 forces
    /// the next sector change to be handled.
    /// </summary>
    int lastRecordedSector;
    int currSession;
    int runningSplit;
    int lastSessionType;

    /// <summary>
    /// Per-sector times in milliseconds; int.MaxValue means no time recorded yet.
    /// </summary>
    int[] OptimalLapSectors;
    int[] BestLapSectors;
    int[] LastLapSectors;

    unsafe public override bool Start()
    {
      // Three slots, indexed by the sector that was just completed.
      OptimalLapSectors = new int[] { int.MaxValue, int.MaxValue, int.MaxValue };
      BestLapSectors = new int[] { int.MaxValue, int.MaxValue, int.MaxValue };
      LastLapSectors = new int[] { int.MaxValue, int.MaxValue, int.MaxValue };

      // Output files are opened only here, so bRecordData must be set before Start.
      if (bRecordData)
        Module1.OpenOutputFiles();

      // && short-circuits: if physics fails to map, graphics and static are not tried.
      return initPhysics() && initGraphics() && initStatic();
    }

    /// <summary>
    /// Reads all three pages directly through pointers; Start must have succeeded first.
    /// </summary>
    unsafe public override bool Update(ref UpdateData dataRef, ref WorkingData workingDataRef)
    {
      SPageFileGraphic* g = (SPageFileGraphic*)m_graphics.mapFileBuffer;
      SPageFilePhysics* p = (SPageFilePhysics*)m_physics.mapFileBuffer;
      SPageFileStatic* s = (SPageFileStatic*)m_static.mapFileBuffer;

      // A zero max fuel on the static page counts as no car loaded, so the poll reports no data.
      if (s->maxFuel == 0.0f)
        return false;

      dataRef.MaxRPM = s->maxRpm;
      dataRef.FuelCapacity = s->maxFuel;
      dataRef.CarModel = new string(s->carModel);

      // Shifts the game's gear index down by one, so a raw 1 becomes 0.
      dataRef.Gear = p->gear - 1;
      dataRef.Rpm = p->rpms;

      // Speed is the length of the three-component velocity vector; for example, (3, 0, 4) gives 5
      // m/s.
      double magnitude = Math.Sqrt(p->velocity[0] * p->velocity[0]+p->velocity[1] * p->velocity[1]+p->velocity[2] * p->velocity[2]);
      dataRef.MetersPerSecond = (float)magnitude;

      dataRef.Fuel = p->fuel;
      dataRef.BrakeBias = p->brakeBias;
      dataRef.DRS = p->drsAvailable;
      if (p->drsEnabled == 1) dataRef.DRS = 2;
      dataRef.Throttle = p->gas;
      dataRef.Brake = p->brake;
      // Inverts the clutch value, so a raw 0.25 becomes 0.75.
      dataRef.Clutch = 1 - p->clutch;
      dataRef.Steering = p->steerAngle;

      // Divides to a 0-1 fraction, so a raw 87.5 becomes 0.875.
      dataRef.TyreWear_FL = p->tyreWear[0] / 100;//0 - 100 float p->tyreWear[4]
      dataRef.TyreWear_FR = p->tyreWear[1] / 100;//0 - 100 float p->tyreWear[4]
      dataRef.TyreWear_RL = p->tyreWear[2] / 100;//0 - 100 float p->tyreWear[4]
      dataRef.TyreWear_RR = p->tyreWear[3] / 100;//0 - 100 float p->tyreWear[4]

      dataRef.AmbientTemperature = p->airTemp;
      dataRef.TrackTemperature = p->roadTemp;

      dataRef.TyreTemp_FL = p->tyreCoreTemp[0];//array floats of length 4, tire temps in celcius
      dataRef.TyreTemp_FR = p->tyreCoreTemp[1];
      dataRef.TyreTemp_RL = p->tyreCoreTemp[2];
      dataRef.TyreTemp_RR = p->tyreCoreTemp[3];

      dataRef.BrakeTemp_FL = p->brakeTemp[0];//array floats of length 4, brake temps in celcius
      dataRef.BrakeTemp_FR = p->brakeTemp[1];
      dataRef.BrakeTemp_RL = p->brakeTemp[2];
      dataRef.BrakeTemp_RR = p->brakeTemp[3];

      // For example, 27.5 psi becomes about 189.6 kPa.
      dataRef.TyrePressure_FL = (float)(p->wheelPressure[0]*6.89476);//psi, multiply by 6.89476 for kpa
      dataRef.TyrePressure_FR = (float)(p->wheelPressure[1]*6.89476);
      dataRef.TyrePressure_RL = (float)(p->wheelPressure[2]*6.89476);
      dataRef.TyrePressure_RR = (float)(p->wheelPressure[3]*6.89476);

      dataRef.Delta = p->performanceMeter;

      dataRef.PitLimiterOn = (g->isInPitLane != 0);

      // Graphics page times are in milliseconds; dividing by 1000 gives seconds, so 83456 becomes
      // 83.456.
      dataRef.LapTimeCurrentF = g->currentTime / 1000.0f;
      dataRef.lapTimePrevious = g->lastTime / 1000.0f;
      dataRef.lapTimeBest = g->bestTime / 1000.0f;
      dataRef.TotalLaps = g->numberOfLaps;
      dataRef.CompletedLaps = g->completedLaps;

      dataRef.Position = g->position;
      dataRef.NumberOfCars = s->numVehicles;

      // Adding one and then mapping the cases passes raw values -1 through 2 through unchanged;
      // any other value leaves SessionType as it was.
      switch (g->session + 1)
      {
        case 0:
          dataRef.SessionType = -1;
          break;
        case 1:
          dataRef.SessionType = 0;
          break;
        case 2:
          dataRef.SessionType = 1;
          break;
        case 3:
          dataRef.SessionType = 2;
          break;
      }

      dataRef.SessionTimeLeft = g->sessionTimeLeft / 1000.0f;
      // Raw 1 becomes Blue, 2 Yellow, 3 Black and 4 White; anything else becomes None.
      switch (g->flag - 1)
      {
        case 0:
          dataRef.Flag = FlagType.Blue;
          break;
        case 1:
          dataRef.Flag = FlagType.Yellow;
          break;
        case 2:
          dataRef.Flag = FlagType.Black;
          break;
        case 3:
          dataRef.Flag = FlagType.White;
          break;
        default:
          dataRef.Flag = FlagType.None;
          break;
      }

      int currSessionType = g->session;
      bool bNew = false;

      // A session change wipes all sector history and the split, and bNew also forces the max-RPM
      // tracking to restart.
      if (lastSessionType != currSessionType)
      {
        lastSessionType = currSessionType;
        lastRecordedSector = -1;

        OptimalLapSectors[0] = int.MaxValue;
        OptimalLapSectors[1] = int.MaxValue;
        OptimalLapSectors[2] = int.MaxValue;
        BestLapSectors[0] = int.MaxValue;
        BestLapSectors[1] = int.MaxValue;
        BestLapSectors[2] = int.MaxValue;
        LastLapSectors[0] = int.MaxValue;
        LastLapSectors[1] = int.MaxValue;
        LastLapSectors[2] = int.MaxValue;
        runningSplit = 0;

        bNew = true;
      }


      int currSector = g->currentSector;
      // Handles only the first poll after the sector index changes, and only once the game reports
      // a nonzero time for the sector just finished.
      if ((lastRecordedSector != currSector) && (g->lastSectorTime != 0))
      {
        lastRecordedSector = currSector;

        // The finished sector is the one before the current one, wrapping so that entering sector
        // 0 means the last sector (sectorCount - 1) was completed.
        int iSectorToCheck;
        if (currSector == 0)
          iSectorToCheck = (s->sectorCount) - 1;
        else
          iSectorToCheck = currSector -1;

        LastLapSectors[iSectorToCheck] = g->lastSectorTime;

        // reset offset on new lap
        if (iSectorToCheck == 0)
          runningSplit = 0;

        // The split grows by the difference from the best lap's time for that sector, in
        // milliseconds: for a best of 40000 and a last of 39700, it drops by 300.
        int BestSectorTime = BestLapSectors[iSectorToCheck] ;
        if ( BestSectorTime != int.MaxValue)
          runningSplit += (g->lastSectorTime) - (BestSectorTime);

        // Keeps the fastest time ever seen for each sector, whichever lap it came from.
        if ( OptimalLapSectors[iSectorToCheck] > g->lastSectorTime)
          OptimalLapSectors[iSectorToCheck] = g->lastSectorTime;

        // When the last sector finishes and the game's last lap time equals its best, the whole
        // just-completed lap becomes the reference for future splits.
        if (iSectorToCheck == (s->sectorCount)-1 && g->lastTime == g->bestTime)
        {
          for (int i = 0; i < s->sectorCount; i++)
            BestLapSectors[i] = LastLapSectors[i];
        }
      }


      dataRef.CurrentSector = g->currentSector;

      // Converts the millisecond split to seconds, so 500 becomes 0.5.
      dataRef.SplitTimePB = runningSplit / 1000.0f;

      if (currCarModel != dataRef.CarModel || bNew == true)
      {
        currCarModel = dataRef.CarModel;
        maxReadRPM = 0;
      }

      // When the static page gives no max RPM, reports the highest RPM seen so far for this car
      // and session instead.
      if (currCarModel != "")
      {
        if (s->maxRpm == 0)
        {
          if (maxReadRPM < dataRef.Rpm)
            maxReadRPM = dataRef.Rpm;

          dataRef.MaxRPM = maxReadRPM;
        }
      }

      workingDataRef.InPitLane = g->isInPitLane;
      workingDataRef.DistanceIntoLap = g->normalizedCarPosition;
      workingDataRef.TrackLength = s->trackSPlineLength;
      // This page has no lap-validity data, so every lap is reported as valid.
      workingDataRef.LapValid = true;

      if (bRecordData)
        RecordData();

      return true;
    }

    /// <summary>
    /// Releases each view and then its handle, and closes the output files if recording was on.
    /// </summary>
    unsafe public override void Dismiss()
    {
      OptimalLapSectors = null;
      BestLapSectors = null;
      LastLapSectors = null;

      UnmapViewOfFile(m_physics.mapFileBuffer);
      CloseHandle((IntPtr)m_physics.hMapFile);

      UnmapViewOfFile(m_graphics.mapFileBuffer);
      CloseHandle((IntPtr)m_graphics.hMapFile);

      UnmapViewOfFile(m_static.mapFileBuffer);
      CloseHandle((IntPtr)m_static.hMapFile);

      if (bRecordData)
        Module1.CloseOutputFiles();
    }

    /// <summary>
    /// The three init methods are virtual, so a subclass can map different pages; each maps one
    /// page at its struct's size under a fixed name.
    /// </summary>
    unsafe protected virtual bool initPhysics()
    {
      return MapPage(m_physics, sizeof(SPageFilePhysics), "Local\\acpmf_physics");
    }

    unsafe protected virtual bool initGraphics()
    {
      return MapPage(m_graphics, sizeof(SPageFileGraphic), "Local\\acpmf_graphics");
    }

    unsafe protected virtual bool initStatic()
    {
      return MapPage(m_static, sizeof(SPageFileStatic), "Local\\acpmf_static");
    }

    /// <summary>
    /// Fills page with a handle and a view of size bytes, and returns false if either step fails.
    /// </summary>
    unsafe private bool MapPage(SMElement page, int size, string name)
    {
      // A handle of 0xFFFFFFFF (INVALID_HANDLE_VALUE) asks for a pagefile-backed mapping with
      // PAGE_READWRITE protection; if a mapping with that name already exists, that mapping is
      // opened instead.
      page.hMapFile = CreateFileMapping(unchecked((int)0xFFFFFFFF), null, 0x04, 0, (UInt32)size, name);
      if (page.hMapFile == null)
        return false;
      // 0x0004 is FILE_MAP_READ: the view is read-only.
      page.mapFileBuffer = (byte*)MapViewOfFile(page.hMapFile, 0x0004, 0, 0, (UInt32)size);
      // If the view cannot be made, the handle is closed and cleared so the element does not hold
      // a half-open mapping.
      if (page.mapFileBuffer == null)
      {
        CloseHandle((IntPtr)page.hMapFile);
        page.hMapFile = null;
      }
      return page.mapFileBuffer != null;
    }

    /// <summary>
    /// Appends a full snapshot of all three pages, so each output file grows by one struct-sized
    /// record per Update.
    /// </summary>
    unsafe private void RecordData()
    {
      RecordPage(Module1.physicsFile, m_physics, sizeof(SPageFilePhysics));
      RecordPage(Module1.graphicsFile, m_graphics, sizeof(SPageFileGraphic));
      RecordPage(Module1.staticFile, m_static, sizeof(SPageFileStatic));
    }

    /// <summary>
    /// Wraps the mapped memory in a stream of exactly size bytes and copies it to the end of the
    /// file.
    /// </summary>
    unsafe private static void RecordPage(FileStream file, SMElement page, int size)
    {
      using (var view = new UnmanagedMemoryStream(page.mapFileBuffer, size))
        view.CopyTo(file);
    }

    protected readonly SMElement m_graphics = new SMElement();
    protected readonly SMElement m_physics = new SMElement();
    protected readonly SMElement m_static = new SMElement();

    /// <summary>
    /// Read by Start, Update and Dismiss; change it only while the fetcher is not running.
    /// </summary>
    public bool bRecordData = false;
  }
}
