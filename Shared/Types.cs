/*
 * Declares the shared enums and the two data structs. UpdateData is the telemetry snapshot that
 * MessageUpdate sends over the network and SharedMemory serializes; WorkingData holds local state
 * whose collections InitWorkingData allocates.
 */
using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Values after None count up from 1 in declaration order, so inserting a member renumbers
    /// every one after it.
    /// </summary>
    public enum GameType
    {
        None = 0,
        AssettoCorsa,
        iRacing,
        GTR2,
        GTLegends,
        PCARS,
        Race,
        RRRE,
        rF2,
        rF1,
        GSCE,
        Automobilista,
        LFS,
        BeamNG,
        DirtSeries,
        F1Series,
        Grid2,
        RBR,
        TestData
    };

    public enum SessionType
    {
        /// <summary>
        /// Unknown is -1 and the rest run 0 to 3; UpdateData stores the session as a plain Int32.
        /// </summary>
        Unknown = -1,
        Practice = 0,
        Qualifying,
        Race,
        Warmup
    };

    /// <summary>
    /// Values 0 to 4 fit the single byte MessageUpdate uses for UpdateData.Flag.
    /// </summary>
    public enum FlagType
    {
        None = 0,
        Yellow,
        Blue,
        Black,
        White
    };

    /// <summary>
    /// BinaryFormatter in SharedMemory.Write requires this attribute; the wire order is set by
    /// MessageUpdate, not by the field order here.
    /// </summary>
    [Serializable]
    public struct UpdateData
    {
        public Int32 MaxRPM;
        public float FuelCapacity;
        public Int32 NumberOfCars;
        public Int32 SessionType;
        public float SessionTimeLeft;
        public bool OutLap;
        public string CarModel;
        public Int32 Rpm;
        public float MetersPerSecond;
        public Int32 Gear;
        public float Fuel;
        public bool PitLimiterOn;
        public bool Headlights;
        public Int32 DRS;
        public Int32 DRSNum;
        public Int32 PTP;
        public Int32 PTPNum;
        public float BrakeBias;
        public string LapTimeCurrentS;
        public float lapTimeBest;
        public float lapTimePrevious;
        public float LapTimeCurrentF;
        public Int32 CurrentSector;
        public float SplitTimePB;
        public float SplitTimeOptimal;
        public float SplitTimeSessionBest;
        public float Delta;
        public Int32 TotalLaps;
        public Int32 CompletedLaps;
        public Int32 Position;
        public float Throttle;
        public float Brake;
        public float Clutch;
        public float Steering;
        public FlagType Flag;
        public float AmbientTemperature;
        public float TrackTemperature;
        public float OilTemp;
        public float WaterTemp;
        public float TyreTemp_FL;
        public float TyreTemp_FR;
        public float TyreTemp_RL;
        public float TyreTemp_RR;
        public float BrakeTemp_FL;
        public float BrakeTemp_FR;
        public float BrakeTemp_RL;
        public float BrakeTemp_RR;
        public float TyreWear_FL;
        public float TyreWear_FR;
        public float TyreWear_RL;
        public float TyreWear_RR;
        public float TyrePressure_FL;
        public float TyrePressure_FR;
        public float TyrePressure_RL;
        public float TyrePressure_RR;
        public float LitresPerLap;
        public float TimePerLitre;
        public float LitresLastLap;
        /// <summary>
        /// Each _Size holds the byte length of the array that follows, not its element count: 12
        /// Int32 lap counts give 48.
        /// </summary>
        public Int32 Driver_Deltas_Size;
        public float[] Driver_Deltas;
        public Int32 Driver_DistanceIntoLap_Size;
        public float[] Driver_DistanceIntoLap;
        public Int32 Driver_CompletedLaps_Size;
        public Int32[] Driver_CompletedLaps;
    };

    /// <summary>
    /// In default(WorkingData) the arrays and the list are null until InitWorkingData.Init runs.
    /// </summary>
    public struct WorkingData
    {
        public GameType RunningGame;
        public Int32 InPitLane;
        public float DistanceIntoLap;
        public float DistanceIntoLapMeters;
        public float TrackLength;
        public bool LapValid;
        public float[] BestLapSectors;
        public float[] CurrentLapSectors;
        public float[] SessionBestLapSectors;
        public float[] PlayerCoordinates;

        public List<DriverInfo> DriverInfoList;
    };
}
