/*
 * Declares three page layouts, physics, graphics and static, as sequential structs packed to four
 * bytes, so a pointer over raw bytes can read them field by field. Fixed buffers hold per-wheel
 * arrays and fixed-length strings inline. Module1 also gains three file streams for physics.bin,
 * graphics.bin and static.bin beside the executable, which OpenOutputFiles creates and
 * CloseOutputFiles closes, in that order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
public unsafe struct SPageFilePhysics
{
  public int packetId;
  public float gas;
  public float brake;
  public float fuel;
  public int gear;
  public int rpms;
  public float steerAngle;
  public float speedKmh;
  /// <summary>
  /// Fixed buffers sit inline, so the offsets run packetId 0, gas 4 up to speedKmh 28, velocity 32
  /// to 43 and accG 44 to 55; adding or removing any field shifts every later one.
  /// </summary>
  public fixed float velocity[3];
  public fixed float accG[3];
  public fixed float wheelSlip[4];
  public fixed float wheelLoad[4];
  public fixed float wheelPressure[4];
  public fixed float wheelAngularSpeed[4];
  public fixed float tyreWear[4];
  public fixed float tyreDirtyLevel[4];
  public fixed float tyreCoreTemp[4];
  public fixed float camberRAD[4];
  public fixed float suspensionTravel[4];
  public float drs;
  public float tc;
  public float heading;
  public float pitch;
  public float roll;
  public float cgHeight;
  public fixed float carDamage[5];
  public int numberOfTyresOut;
  public int pitLimiterOn;
  public float abs;
  public float kersCharge;
  public float kersInput;
  public int autoShifterOn;
  public fixed float rideHeight[2];
  public float turboBoost;
  public float ballast;
  public float airDensity;
  public float airTemp;
  public float roadTemp;
  public fixed float localAngularVel[3];
  public float finalFF;
  public float performanceMeter;
  public int engineBrake;
  public int ersRecoveryLevel;
  public int ersPowerLevel;
  public int ersHeatCharging;
  public int ersIsCharging;
  public float kersCurrentKJ;
  public int drsAvailable;
  public int drsEnabled;
  public fixed float brakeTemp[4];
  public float clutch;
  public fixed float tyreTempI[4];
  public fixed float tyreTempM[4];
  public fixed float tyreTempO[4];
  public int isAIControlled;
  /// <summary>
  /// Each of these three buffers holds 12 floats, 48 bytes.
  /// </summary>
  public fixed float tyreContactPoint[12];
  public fixed float tyreContactNormal[12];
  public fixed float tyreContactHeading[12];
  public float brakeBias;
  public fixed float localVelocity[3];
}

[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
public unsafe struct SPageFileGraphic
{
  public int packetId;
  public int status;
  public int session;
  /// <summary>
  /// Each fixed char is two bytes, so a 15-character field takes 30 bytes. The four such fields run
  /// from 12 to 131, and completedLaps lands on 132 with no padding.
  /// </summary>
  public fixed char currentTimeText[15];
  public fixed char lastTimeText[15];
  public fixed char bestTimeText[15];
  public fixed char split[15];
  public int completedLaps;
  public int position;
  public int currentTime;
  public int lastTime;
  public int bestTime;
  public float sessionTimeLeft;
  public float distanceTraveled;
  public int isInPit;
  public int currentSector;
  public int lastSectorTime;
  public int numberOfLaps;
  /// <summary>
  /// 33 characters take 66 bytes, from 176 to 241, so two padding bytes follow to put
  /// replayTimeMultiplier on 244.
  /// </summary>
  public fixed char tyreCompound[33];
  public float replayTimeMultiplier;
  public float normalizedCarPosition;
  public fixed float carCoordinates[3];
  public float penaltyTime;
  public int flag;
  public int idealLineOn;
  public int isInPitLane;
  public float surfaceGrip;
  public int mandatoryPitDone;
  public float windSpeed;
  public float windDirection;
}

[StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
public unsafe struct SPageFileStatic
{
  public fixed char smVersion[15];
  public fixed char acVersion[15];
  public int numberOfSessions;
  public int numVehicles;
  /// <summary>
  /// The five 33-character names run from 68 to 397, so sectorCount is padded from 398 up to 400.
  /// </summary>
  public fixed char carModel[33];
  public fixed char track[33];
  public fixed char playerName[33];
  public fixed char playerSurname[33];
  public fixed char playerNick[33];
  public int sectorCount;
  public float maxTorque;
  public float maxPower;
  public int maxRpm;
  public float maxFuel;
  public fixed float suspensionMaxTravel[4];
  public fixed float tyreRadius[4];
  public float maxTurboBoost;
  /// <summary>
  /// The two deprecated floats still occupy their slots, so the fields after them keep their
  /// offsets.
  /// </summary>
  public float deprecated_1;
  public float deprecated_2;
  public int penaltiesEnabled;
  public float aidFuelRate;
  public float aidTireRate;
  public float aidMechanicalDamage;
  public int aidAllowTyreBlankets;
  public float aidStability;
  public int aidAutoClutch;
  public int aidAutoBlip;
  public int hasDRS;
  public int hasERS;
  public int hasKERS;
  public float kersMaxJ;
  public int engineBrakeSettingsCount;
  public int ersPowerControllerCount;
  public float trackSPlineLength;
  public fixed char trackConfiguration[33];
  public float ersMaxJ;
  public int isTimedRace;
  public int hasExtraLap;
  public fixed char carSkin[33];
  public int reversedGridPositions;
  public int pitWindowStart;
  public int pitWindowEnd;
}

internal unsafe partial class Module1
{
  internal static FileStream physicsFile;
  internal static FileStream graphicsFile;
  internal static FileStream staticFile;

  internal static void OpenOutputFiles()
  {
    // File.Create truncates an existing file, so each open starts the three dumps empty. The paths
    // use the application's base directory, not the working directory.
    physicsFile = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "physics.bin"));
    graphicsFile = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "graphics.bin"));
    staticFile = File.Create(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "static.bin"));
  }

  internal static void CloseOutputFiles()
  {
    // The fields stay null until OpenOutputFiles runs, so this call must follow it.
    physicsFile.Close();
    graphicsFile.Close();
    staticFile.Close();
  }
}
