/*
 * Feeds SessionData.ProcessData hand-built frames and checks what it derives: fuel use per lap,
 * intervals to other drivers, and the live delta and splits against the best lap. It also checks
 * that a lap map which cannot be saved does not stop updates. SessionData is static and keeps
 * state between calls, so each test sends its frames in a set order. Each test also sets
 * Global.RunningGame first, because the shared static may still hold another test's game.
 */
using System;
using System.Reflection;
using DashServer;
using Shared;
using Xunit;

namespace DashPanel.Tests
{
    public class SessionDataTests
    {
        /// <summary>
        /// Carried from frame to frame within a test, as the running state the game would supply.
        /// </summary>
        WorkingData m_working;

        public SessionDataTests()
        {
            InitWorkingData.Init(ref m_working);
            // A frame with session type −1 goes through first, so each test's own frames begin
            // from a session type that differs from the last one SessionData saw.
            var unknown = new UpdateData { SessionType = -1 };
            SessionData.ProcessData(ref unknown, ref m_working);
        }

        /// <summary>
        /// Sets the distance on the shared WorkingData before processing, since that is how it
        /// reaches SessionData. Returns the update carrying the derived fields.
        /// </summary>
        UpdateData Frame(int sessionType, int laps, int sector, float fuel = 0f, float time = 0f, float previous = 0f, float best = 0f, float meters = 0f)
        {
            var update = new UpdateData { SessionType = sessionType, CompletedLaps = laps, CurrentSector = sector, Fuel = fuel,
                LapTimeCurrentF = time, lapTimePrevious = previous, lapTimeBest = best };
            m_working.DistanceIntoLapMeters = meters;
            SessionData.ProcessData(ref update, ref m_working);
            return update;
        }

        [Fact]
        public void FuelCountsLitresOverCompletedLaps()
        {
            Global.RunningGame = GameType.AssettoCorsa;
            // Laps 0 to 2 with 50, 47 and 44.5 litres. After one lap only the last-lap figure, 3,
            // is known, and the averages stay −1. After two laps the mean is (3 + 2.5) / 2 = 2.75,
            // and time per litre is the mean lap (90 + 86) / 2 = 88 divided by 2.75, which is 32.
            Frame(0, 0, 1, fuel: 50f);
            var lap1 = Frame(0, 1, 0, fuel: 47f, previous: 90f);
            var lap2 = Frame(0, 2, 0, fuel: 44.5f, previous: 86f);

            Assert.Equal(new[] { 3f, -1f, -1f }, new[] { lap1.LitresLastLap, lap1.LitresPerLap, lap1.TimePerLitre });
            Assert.Equal(new[] { 2.5f, 2.75f, 32f }, new[] { lap2.LitresLastLap, lap2.LitresPerLap, lap2.TimePerLitre });
        }

        [Fact]
        public void IntervalsAddUpDeltasInARaceAndCompareBestLapsOtherwise()
        {
            Global.RunningGame = GameType.rF2;
            Frame(2, 0, 0);
            foreach (float delta in new[] { 0f, 1.5f, 2.25f })
                m_working.DriverInfoList.Add(new DriverInfo { DeltaFront = delta });
            // The player runs second. The car ahead is 1.5 ahead, which is the player's own gap to
            // it; the player gets 0; and the car behind gets its own 2.25.
            var race = new UpdateData { SessionType = 2, NumberOfCars = 3, Position = 2 };
            SessionData.ProcessData(ref race, ref m_working);

            // The practice result comes only from the three entries added after this session
            // change, not from the race entries before it.
            Frame(0, 0, 0);
            foreach (float bestLap in new[] { 89f, 0f, 92f })
                m_working.DriverInfoList.Add(new DriverInfo { BestLap = bestLap });
            // Against a best of 90, 89 gives 1 and 92 gives 2, so the size of the difference is
            // kept. A driver with no best lap (0) gets 0.
            var practice = new UpdateData { SessionType = 0, NumberOfCars = 3, lapTimeBest = 90f };
            SessionData.ProcessData(ref practice, ref m_working);

            Assert.Equal(new[] { 1.5f, 0f, 2.25f }, race.Driver_Deltas);
            Assert.Equal(12, race.Driver_Deltas_Size);
            Assert.Equal(new[] { 1f, 0f, 2f }, practice.Driver_Deltas);
        }

        [Fact]
        public void LiveDeltaAndSplitsFollowTheBestLap()
        {
            Global.RunningGame = GameType.rF2;
            m_working.TrackLength = 100f;
            m_working.LapValid = true;
            // Lap 0 is the reference: 10 s over 100 m, passing 30 m at 3 s. The sector arrays are
            // set before each frame that reads them.
            Frame(0, 0, 0, time: 1f, meters: 10f);
            m_working.CurrentLapSectors = new[] { 3f, -1f, -1f };
            Frame(0, 0, 1, time: 3f, meters: 30f);
            m_working.CurrentLapSectors = new[] { 3f, 6f, -1f };
            Frame(0, 0, 2, time: 6f, meters: 60f);
            m_working.CurrentLapSectors = new[] { 3f, 6f, 10f };
            m_working.BestLapSectors = new[] { 3f, 6f, 10f };
            m_working.SessionBestLapSectors = new[] { 2.75f, 6f, 10f };
            Frame(0, 1, 0, time: 0.5f, previous: 10f, best: 10f, meters: 5f);
            m_working.CurrentLapSectors = new[] { 2.5f, -1f, -1f };
            // At 30 m, lap 1 shows 2.5 s against 3 s, so the delta is −0.5. Sector one's 2.5
            // against the best 3 gives −0.5 for both PB and optimal, and against the session best
            // 2.75 it gives −0.25.
            var sector1 = Frame(0, 1, 1, time: 2.5f, previous: 10f, best: 10f, meters: 30f);

            Assert.Equal(new[] { -0.5f, -0.5f, -0.5f, -0.25f }, new[] { sector1.Delta, sector1.SplitTimePB, sector1.SplitTimeOptimal, sector1.SplitTimeSessionBest });
        }

        [Fact]
        public void LiveDeltaJoinedMidSessionTakesTheFirstRecordedBestLap()
        {
            Global.RunningGame = GameType.AssettoCorsa;
            m_working.TrackLength = 100f;
            m_working.LapValid = true;
            // Joining on lap 3 with no recorded lap leaves the delta at 0. The next lap expects
            // −0.25, and a frame 3 m short of the line, with a negative distance, keeps −0.25.
            var joined = Frame(0, 3, 1, time: 5f, previous: 90f, best: 90f, meters: 40f);
            var next = Frame(0, 4, 0, time: 1f, previous: 88f, best: 88f, meters: 10f);
            var behindTheLine = Frame(0, 4, 0, time: 2f, previous: 88f, best: 88f, meters: -3f);

            Assert.Equal(new[] { 0f, -0.25f, -0.25f }, new[] { joined.Delta, next.Delta, behindTheLine.Delta });
            // A distance under one metre must not throw.
            Assert.Null(Record.Exception(() => Frame(0, 4, 0, time: 3f, previous: 88f, best: 88f, meters: 0.4f)));
        }

        [Fact]
        public void LapMapThatCannotBeSavedLeavesTheUpdatesGoing()
        {
            // Clears DashServer.Map's private static flag, so a save is attempted again in this
            // test whatever earlier tests did.
            typeof(SessionData).Assembly.GetType("DashServer.Map").GetField("bMapSaved", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Global.RunningGame = GameType.AssettoCorsa;
            m_working.TrackLength = 100f;
            m_working.LapValid = true;
            string folder = Environment.CurrentDirectory;
            // A write-protected folder: no file can be made in /sys, not even by root.
            Environment.CurrentDirectory = "/sys/kernel";
            try
            {
                // Going from lap 0 to lap 1 completes a lap, and the map save is tried in the
                // protected folder. ProcessData must not throw.
                Frame(0, 0, 0, time: 1f, meters: 10f);
                Assert.Null(Record.Exception(() => Frame(0, 1, 0, time: 1f, meters: 10f)));
            }
            finally
            {
                Environment.CurrentDirectory = folder;
            }
        }
    }
}
