/*
 * Drives R3EDataFetcher, PCDataFetcher and rFactor2DataFetcher against SharedPage blocks that the
 * tests create, zero and then fill field by field through a typed pointer. Each test then checks
 * what Update copies or derives into UpdateData and WorkingData. A fetcher's Start succeeds only
 * once its page exists, and Update is expected false while the page is still all zero and true
 * once it carries values. The running-split tests call Update once per sector change, since the
 * fetchers carry the best lap and the split from one call to the next. One test reads
 * /proc/self/fd to show that a failed Start leaves no descriptor behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using DataReaders;
using Shared;
using Xunit;

namespace DashPanel.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a freshly zeroed page and a
    /// started fetcher. Dispose dismisses the fetcher before it closes the page the fetcher maps.
    /// </summary>
    public unsafe class R3EFetcherTests : IDisposable
    {
        readonly SharedPage m_page = new SharedPage("$R3E", 29292);
        readonly R3EDataFetcher m_fetcher = new R3EDataFetcher();
        /// <summary>
        /// Typed view of the page buffer; whatever is written through it is what the fetcher reads
        /// on its next Update.
        /// </summary>
        readonly R3EData* m_r3e;
        UpdateData m_data;
        WorkingData m_working;

        public R3EFetcherTests()
        {
            m_r3e = m_page.As<R3EData>();
            Assert.True(m_fetcher.Start());
        }

        public void Dispose()
        {
            m_fetcher.Dismiss();
            m_page.Dispose();
        }

        bool Update() => m_fetcher.Update(ref m_data, ref m_working);

        [Fact]
        public void PageGivesItsValues()
        {
            // The page is still all zero here, and Update is expected to report no frame.
            Assert.False(Update());

            // Engine rates are given in radians per second. The test expects 500 to read as 4775
            // rpm, because 500 × 60 / 2π ≈ 4774.6, while the maximum is checked through
            // Conversions.RadiansToRpm itself.
            m_r3e->max_engine_rps = 800f;
            m_r3e->engine_rps = 500f;
            m_r3e->gear = 3;
            m_r3e->fuel_left = 42f;
            m_r3e->position = 4;
            m_r3e->session_type = 2;
            m_r3e->flag_blue = 1;
            // Three readings across one tyre: 80, 90 and 100. Since 90 is both their middle and
            // their mean, the front-right assertion holds either way.
            m_r3e->tire_temp[6] = 80f;
            m_r3e->tire_temp[7] = 90f;
            m_r3e->tire_temp[8] = 100f;
            m_r3e->tire_pressure[3] = 180f;
            // Available and engaged together are expected to read as DRS state 2.
            m_r3e->drs_available = 1;
            m_r3e->drs_engaged = 1;
            m_r3e->pit_limiter = 1;
            m_r3e->in_pitlane = 1;
            m_r3e->lap_distance = 1234f;
            m_r3e->layout_length = 5000f;
            m_r3e->current_lap_valid = 1;
            Assert.True(Update());

            Assert.Equal(Conversions.RadiansToRpm(800f), m_data.MaxRPM);
            Assert.Equal(4775, m_data.Rpm);
            Assert.Equal(3, m_data.Gear);
            Assert.Equal(42f, m_data.Fuel);
            Assert.Equal(4, m_data.Position);
            Assert.Equal(2, m_data.SessionType);
            Assert.Equal(FlagType.Blue, m_data.Flag);
            Assert.Equal(90f, m_data.TyreTemp_FR);
            Assert.Equal(180f, m_data.TyrePressure_RR);
            Assert.Equal(2, m_data.DRS);
            Assert.True(m_data.PitLimiterOn);
            Assert.Equal(1, m_working.InPitLane);
            Assert.Equal(1234f, m_working.DistanceIntoLapMeters);
            Assert.Equal(5000f, m_working.TrackLength);
            Assert.True(m_working.LapValid);
        }

        [Fact]
        public void RunningSplitComparesEachSectorWithTheBestLap()
        {
            // Best sector times run cumulatively from the line, 30, 70 and 120, so sector two on
            // its own took 40.
            m_r3e->max_engine_rps = 800f;
            m_r3e->track_sector = 1;
            m_r3e->sector_time_best_self[0] = 30f;
            m_r3e->sector_time_best_self[1] = 70f;
            m_r3e->sector_time_best_self[2] = 120f;
            Assert.True(Update());

            // Entering sector 2, CurrentSector reads 1 because it is counted from zero. Sector one
            // done in 29 against the best 30 gives a split of −1.
            m_r3e->track_sector = 2;
            m_r3e->sector_time_current_self[0] = 29f;
            Update();
            Assert.Equal(1, m_data.CurrentSector);
            Assert.Equal(-1f, m_data.SplitTimePB);

            // At the end of sector two, 71.5 against the cumulative 70 gives +1.5.
            m_r3e->track_sector = 3;
            m_r3e->sector_time_current_self[1] = 71.5f;
            Update();
            Assert.Equal(1.5f, m_data.SplitTimePB);

            // Crossing the line at 119 gives −1 against the 120 the lap was run against, even
            // though the best drops to 119 in the same frame. The split therefore uses the best
            // held before this update.
            m_r3e->track_sector = 1;
            m_r3e->sector_time_previous_self[2] = 119f;
            m_r3e->sector_time_best_self[2] = 119f;
            Update();
            Assert.Equal(-1f, m_data.SplitTimePB);
        }
    }

    /// <summary>
    /// Not IDisposable: each test opens its own page and calls Dismiss before the page is disposed.
    /// </summary>
    public unsafe class PCarsFetcherTests
    {
        readonly PCDataFetcher m_fetcher = new PCDataFetcher();
        UpdateData m_data;
        WorkingData m_working;

        bool Update() => m_fetcher.Update(ref m_data, ref m_working);

        /// <summary>
        /// Steps the participant array pointer on by one element, giving the entry at index 1,
        /// which the tests also set as mViewedParticipantIndex.
        /// </summary>
        static pCARS_ParticipantInfo* Player(pCARS_SharedMemory* s) => (pCARS_ParticipantInfo*)s->mParticipantInfo + 1;

        /// <summary>
        /// Creates the page at full struct size before starting the fetcher, and Start is asserted
        /// true, so callers always get a live fetcher.
        /// </summary>
        SharedPage Open()
        {
            var page = new SharedPage("$pcars$", sizeof(pCARS_SharedMemory));
            Assert.True(m_fetcher.Start());
            return page;
        }

        [Fact]
        public void PageGivesItsValues()
        {
            // No page exists yet, so Start must fail.
            Assert.False(m_fetcher.Start());
            using (SharedPage page = Open())
            {
                Assert.False(Update());

                pCARS_SharedMemory* s = page.As<pCARS_SharedMemory>();
                // Codes are written as the page carries them. The asserts expect mSessionState 3
                // to read as session type 1, mHighestFlagColour 5 as a yellow flag, mPitMode 2 as
                // in the pit lane, and mCarFlags 8 as the pit limiter on.
                s->mGameState = 2;
                s->mSessionState = 3;
                s->mViewedParticipantIndex = 1;
                s->mNumParticipants = 12;
                Player(s)->mRacePosition = 5;
                Player(s)->mLapsCompleted = 7;
                // The page counts sectors from one, while the result is checked from zero: 2 here
                // becomes CurrentSector 1.
                Player(s)->mCurrentSector = 2;
                Player(s)->mCurrentLapDistance = 800f;
                s->mTrackLength = 3200f;
                s->mLapInvalidated = 1;
                s->mHighestFlagColour = 5;
                s->mPitMode = 2;
                s->mCarFlags = 8;
                // Fuel is a fraction of capacity, so 0.5 × 60 gives 30 litres. Lap distance also
                // becomes a fraction: 800 / 3200 = 0.25.
                s->mFuelLevel = 0.5f;
                s->mFuelCapacity = 60f;
                s->mRpm = 7100f;
                s->mGear = 4;
                s->mTyreTemp[2] = 85f;
                s->mTrackTemperature = 31f;
                Assert.True(Update());
                // Dismissed before the asserts, while the page is still mapped, so the fetcher
                // releases the page before the using block disposes it.
                m_fetcher.Dismiss();

                Assert.Equal(12, m_data.NumberOfCars);
                Assert.Equal(5, m_data.Position);
                Assert.Equal(7, m_data.CompletedLaps);
                Assert.Equal(1, m_data.CurrentSector);
                Assert.Equal(1, m_data.SessionType);
                Assert.Equal(FlagType.Yellow, m_data.Flag);
                Assert.True(m_data.PitLimiterOn);
                Assert.Equal(30f, m_data.Fuel);
                Assert.Equal(7100, m_data.Rpm);
                Assert.Equal(4, m_data.Gear);
                Assert.Equal(85f, m_data.TyreTemp_RL);
                Assert.Equal(31f, m_data.TrackTemperature);
                Assert.Equal(1, m_working.InPitLane);
                Assert.Equal(800f, m_working.DistanceIntoLapMeters);
                Assert.Equal(0.25f, m_working.DistanceIntoLap);
                Assert.False(m_working.LapValid);
            }
        }

        [DllImport("libc")]
        static extern int readlink(string path, byte[] target, int size);

        /// <summary>
        /// Counts this process's descriptors whose /proc/self/fd link resolves to path. readlink
        /// writes no terminating zero and returns the byte count, or −1 on failure, which Math.Max
        /// turns into an empty name. That is why one 256-byte buffer can be reused: only the
        /// returned length is decoded.
        /// </summary>
        static int DescriptorsOpenOn(string path)
        {
            var target = new byte[256];
            return Directory.GetFiles("/proc/self/fd").Count(fd => Encoding.ASCII.GetString(target, 0, Math.Max(0, readlink(fd, target, target.Length))) == path);
        }

        [Fact]
        public void StartOnAPageWithNoSizeYetLeavesNoMappingOpen()
        {
            // Each key is the /dev/shm file behind a page name, and the value is the fetcher that
            // opens it; both fetchers go through the same checks.
            var fetchers = new Dictionary<string, DataFetcherBase> { { "/dev/shm/$pcars$", m_fetcher }, { "/dev/shm/$DashPanel_rFactor$", new rFactor2DataFetcher() } };
            foreach (KeyValuePair<string, DataFetcherBase> fetcher in fetchers)
            {
                // An empty file is a page that exists but has size zero.
                File.Create(fetcher.Key).Dispose();
                try
                {
                    // Start is tried twice, so a repeated failing attempt is covered too. After
                    // Dismiss, no descriptor may remain on the file.
                    Assert.False(fetcher.Value.Start());
                    Assert.False(fetcher.Value.Start());
                    fetcher.Value.Dismiss();
                    Assert.Equal(0, DescriptorsOpenOn(fetcher.Key));
                }
                finally
                {
                    File.Delete(fetcher.Key);
                }
            }
        }

        [Fact]
        public void RunningSplitAddsSectorDifferencesToTheBestLap()
        {
            using (SharedPage page = Open())
            {
                pCARS_SharedMemory* s = page.As<pCARS_SharedMemory>();
                s->mGameState = 2;
                s->mSessionState = 5;
                s->mViewedParticipantIndex = 1;
                // Sets the player's sector, counted from one, and the two sector times the page
                // shows, then requires Update to report a frame.
                Action<uint, float, float> sector = (uint current, float s1, float s2) =>
                {
                    Player(s)->mCurrentSector = current;
                    s->mCurrentSector1Time = s1;
                    s->mCurrentSector2Time = s2;
                    Assert.True(Update());
                };

                // Sector times here are per sector, not cumulative. The split is the running sum
                // of each finished sector's difference from the same sector of the best lap.
                sector(1, 0, 0);
                sector(2, 30, 0);
                sector(3, 30, 40);
                // The first lap's sectors 30, 40 and 50 add up to the 120 set as last and best, so
                // crossing the line gives a split of 0.
                s->mCurrentSector3Time = 50f;
                s->mLastLapTime = s->mBestLapTime = 120f;
                sector(1, 30, 40);
                Assert.Equal(0f, m_data.SplitTimePB);

                // 29 against 30 gives −1; then 41.5 against 40 adds 1.5, giving 0.5.
                sector(2, 29, 40);
                Assert.Equal(-1f, m_data.SplitTimePB);
                sector(3, 29, 41.5f);
                Assert.Equal(0.5f, m_data.SplitTimePB);
                // A third sector of 49 against 50 brings the split to −0.5 at the line. The lap,
                // 29 + 41.5 + 49 = 119.5, becomes the new best.
                s->mCurrentSector3Time = 49f;
                s->mLastLapTime = s->mBestLapTime = 119.5f;
                sector(1, 29, 41.5f);
                Assert.Equal(-0.5f, m_data.SplitTimePB);

                // Sector one is now compared with the new best's 29, so 30 gives +1 rather than 0.
                sector(2, 30, 41.5f);
                Assert.Equal(1f, m_data.SplitTimePB);
                m_fetcher.Dismiss();
            }
        }
    }

    public unsafe class RFactorFetcherTests
    {
        readonly rFactor2DataFetcher m_fetcher = new rFactor2DataFetcher();
        UpdateData m_data;
        WorkingData m_working;

        /// <summary>
        /// Unlike the other two classes, WorkingData is prepared with InitWorkingData.Init before
        /// any Update.
        /// </summary>
        public RFactorFetcherTests()
        {
            InitWorkingData.Init(ref m_working);
        }

        bool Update() => m_fetcher.Update(ref m_data, ref m_working);

        [Fact]
        public void PageGivesItsValuesAndSectors()
        {
            Assert.False(m_fetcher.Start());
            using (var page = new SharedPage("$DashPanel_rFactor$", sizeof(RF2Data)))
            {
                Assert.True(m_fetcher.Start());
                Assert.False(Update());

                RF2Data* d = page.As<RF2Data>();
                d->NumVehicles = 1;
                d->Place[0] = 1;
                d->Rpm = 8200f;
                d->Gear = 5;
                d->Session = 2;
                d->Flag = (int)FlagType.Blue;
                d->PitLimiter = 1;
                d->InPitLane = 1;
                // The sector is passed through unshifted, unlike with the other fetchers: 2 on the
                // page is expected as CurrentSector 2.
                d->Sector = 2;
                d->LapDistance = 1500f;
                d->TrackLength = 6000f;
                d->LapValid = 1;
                d->PlayerPosition[1] = -3f;
                // Only index 1 of each sector array is set, and the asserts expect all three
                // arrays copied whole, zeros included.
                d->CurrentLapSectors[1] = 61f;
                d->BestLapSectors[1] = 60f;
                d->SessionBestLapSectors[1] = 59f;
                d->BrakeTemp[3] = 400f;
                Assert.True(Update());
                m_fetcher.Dismiss();

                Assert.Equal(8200, m_data.Rpm);
                Assert.Equal(5, m_data.Gear);
                Assert.Equal(2, m_data.SessionType);
                Assert.Equal(FlagType.Blue, m_data.Flag);
                Assert.True(m_data.PitLimiterOn);
                Assert.Equal(2, m_data.CurrentSector);
                Assert.Equal(400f, m_data.BrakeTemp_RR);
                Assert.Equal(1, m_working.InPitLane);
                Assert.Equal(1500f, m_working.DistanceIntoLapMeters);
                Assert.Equal(6000f, m_working.TrackLength);
                Assert.True(m_working.LapValid);
                Assert.Equal(-3f, m_working.PlayerCoordinates[1]);
                Assert.Equal(new[] { 0f, 61f, 0f }, m_working.CurrentLapSectors);
                Assert.Equal(new[] { 0f, 60f, 0f }, m_working.BestLapSectors);
                Assert.Equal(new[] { 0f, 59f, 0f }, m_working.SessionBestLapSectors);
            }
        }

        [Fact]
        public void DriversComeInRacePositionOrder()
        {
            // Here the page is filled before Start, so the first Update already sees three cars.
            using (var page = new SharedPage("$DashPanel_rFactor$", sizeof(RF2Data)))
            {
                RF2Data* d = page.As<RF2Data>();
                d->TrackLength = 1000f;
                d->NumVehicles = 3;
                // Slots hold places 3, 1 and 2, and every value is derived from the place. The
                // asserts expect them sorted by place: best laps 93, 91, 92 come back as 91, 92,
                // 93; gaps 4.5, 0, 3 as 0, 3, 4.5; and laps 7, 9, 8 as 9, 8, 7.
                int[] places = { 3, 1, 2 };
                for (int i = 0; i < 3; i++)
                {
                    d->Place[i] = places[i];
                    d->BestLap[i] = 90f + places[i];
                    d->TimeBehindNext[i] = places[i] == 1 ? 0f : 1.5f * places[i];
                    d->LapsCompleted[i] = 10 - places[i];
                    // Distances of 300, 100 and 200 on a 1000 m track give 0.1, 0.2 and 0.3 once
                    // ordered.
                    d->VehicleLapDistance[i] = 100f * places[i];
                }
                Assert.True(m_fetcher.Start());
                Assert.True(Update());
                m_fetcher.Dismiss();

                Assert.Equal(3, m_data.NumberOfCars);
                Assert.Equal(new[] { 91f, 92f, 93f }, m_working.DriverInfoList.ConvertAll(driver => driver.BestLap));
                Assert.Equal(new[] { 0f, 3f, 4.5f }, m_working.DriverInfoList.ConvertAll(driver => driver.DeltaFront));
                Assert.Equal(new[] { 9, 8, 7 }, m_data.Driver_CompletedLaps);
                Assert.Equal(new[] { 0.1f, 0.2f, 0.3f }, m_data.Driver_DistanceIntoLap);
                // 12 matches three entries of 4 bytes each.
                Assert.Equal(12, m_data.Driver_CompletedLaps_Size);
            }
        }
    }
}
