/*
 * Declares two sequential-layout structs whose field order and sizes reproduce a shared-memory
 * block byte for byte, so a pointer into the mapped block can be read as pCARS_SharedMemory
 * without copying field by field. pCARS_ParticipantInfo describes one entry of the participant
 * table, which the outer struct stores only as raw bytes. Fixed buffers hold the strings, vectors
 * and four-entry arrays inline, which is why both structs are unsafe. Offsets follow from
 * declaration order plus alignment padding, so inserting, removing or resizing any field shifts
 * every field after it.
 */
using System.Runtime.InteropServices;

namespace DataReaders
{
  /// <summary>
  /// Sequential layout pads the single byte plus the 64-byte name (65 bytes) to 68 so the float
  /// array is 4-byte aligned; adding 12 + 4 + 16 gives 100 bytes per entry.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public unsafe struct pCARS_ParticipantInfo
  {
    public byte mIsActive;
    public fixed sbyte mName[64];
    public fixed float mWorldPosition[3];
    public float mCurrentLapDistance;
    public uint mRacePosition;
    public uint mLapsCompleted;
    public uint mCurrentLap;
    public uint mCurrentSector;
  }

  [StructLayout(LayoutKind.Sequential)]
  public unsafe struct pCARS_SharedMemory
  {
    public uint mVersion;
    public uint mBuildVersionNumber;

    public uint mGameState;
    public uint mSessionState;
    public uint mRaceState;

    public int mViewedParticipantIndex;
    public int mNumParticipants;
    /// <summary>
    /// A fixed buffer cannot have a struct element type, so the participant table is kept as 64 ×
    /// 100 bytes: 64 slots of sizeof(pCARS_ParticipantInfo), with slot i starting at byte i * 100
    /// of this buffer.
    /// </summary>
    public fixed byte mParticipantInfo[64 * 100];

    public float mUnfilteredThrottle;
    public float mUnfilteredBrake;
    public float mUnfilteredSteering;
    public float mUnfilteredClutch;

    public fixed sbyte mCarName[64];
    public fixed sbyte mCarClassName[64];

    public uint mLapsInEvent;
    public fixed sbyte mTrackLocation[64];
    public fixed sbyte mTrackVariation[64];
    public float mTrackLength;

    /// <summary>
    /// A one-byte field followed by a float gets three padding bytes so the next float stays
    /// aligned; the same holds after mAntiLockActive and mBoostActive.
    /// </summary>
    public byte mLapInvalidated;
    public float mBestLapTime;
    public float mLastLapTime;
    public float mCurrentTime;
    public float mSplitTimeAhead;
    public float mSplitTimeBehind;
    public float mSplitTime;
    public float mEventTimeRemaining;
    public float mPersonalFastestLapTime;
    public float mWorldFastestLapTime;
    public float mCurrentSector1Time;
    public float mCurrentSector2Time;
    public float mCurrentSector3Time;
    public float mFastestSector1Time;
    public float mFastestSector2Time;
    public float mFastestSector3Time;
    public float mPersonalFastestSector1Time;
    public float mPersonalFastestSector2Time;
    public float mPersonalFastestSector3Time;
    public float mWorldFastestSector1Time;
    public float mWorldFastestSector2Time;
    public float mWorldFastestSector3Time;

    public uint mHighestFlagColour;
    public uint mHighestFlagReason;

    public uint mPitMode;
    public uint mPitSchedule;

    public uint mCarFlags;
    public float mOilTempCelsius;
    public float mOilPressureKPa;
    public float mWaterTempCelsius;
    public float mWaterPressureKPa;
    public float mFuelPressureKPa;
    public float mFuelLevel;
    public float mFuelCapacity;
    public float mSpeed;
    public float mRpm;
    public float mMaxRPM;
    public float mBrake;
    public float mThrottle;
    public float mClutch;
    public float mSteering;
    public int mGear;
    public int mNumGears;
    public float mOdometerKM;
    public byte mAntiLockActive;
    public int mLastOpponentCollisionIndex;
    public float mLastOpponentCollisionMagnitude;
    public byte mBoostActive;
    public float mBoostAmount;

    public fixed float mOrientation[3];
    public fixed float mLocalVelocity[3];
    public fixed float mWorldVelocity[3];
    public fixed float mAngularVelocity[3];
    public fixed float mLocalAcceleration[3];
    public fixed float mWorldAcceleration[3];
    public fixed float mExtentsCentre[3];

    public fixed uint mTyreFlags[4];
    public fixed uint mTerrain[4];
    public fixed float mTyreY[4];
    public fixed float mTyreRPS[4];
    public fixed float mTyreSlipSpeed[4];
    public fixed float mTyreTemp[4];
    public fixed float mTyreGrip[4];
    public fixed float mTyreHeightAboveGround[4];
    public fixed float mTyreLateralStiffness[4];
    public fixed float mTyreWear[4];
    public fixed float mBrakeDamage[4];
    public fixed float mSuspensionDamage[4];
    public fixed float mBrakeTempCelsius[4];
    public fixed float mTyreTreadTemp[4];
    public fixed float mTyreLayerTemp[4];
    public fixed float mTyreCarcassTemp[4];
    public fixed float mTyreRimTemp[4];
    public fixed float mTyreInternalAirTemp[4];

    public uint mCrashState;
    public float mAeroDamage;
    public float mEngineDamage;

    public float mAmbientTemperature;
    public float mTrackTemperature;
  }
}
