/*
 * Drives ACDataFetcher and GTR2DataFetcher against shared pages the tests create under the names
 * the fetchers open, writing raw fields through pointers and checking the converted values in
 * UpdateData and WorkingData. xUnit builds a fresh instance per test, so each test starts from new
 * pages holding only the constructor's car model, fuel capacity and sector count, and m_working
 * carries state only between the updates of one test. Each test starts the fetcher, updates, then
 * dismisses it before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DataReaders;
using Shared;
using Xunit;

namespace DashPanel.Tests
{
    public unsafe class ACFetcherTests : IDisposable
    {
        readonly SharedPage m_physicsPage = new SharedPage("Local\\acpmf_physics", sizeof(SPageFilePhysics));
        readonly SharedPage m_graphicsPage = new SharedPage("Local\\acpmf_graphics", sizeof(SPageFileGraphic));
        readonly SharedPage m_staticPage = new SharedPage("Local\\acpmf_static", sizeof(SPageFileStatic));
        readonly SPageFilePhysics* p;
        readonly SPageFileGraphic* g;
        readonly SPageFileStatic* s;
        readonly ACDataFetcher m_fetcher = new ACDataFetcher();
        WorkingData m_working;

        public ACFetcherTests()
        {
            p = m_physicsPage.As<SPageFilePhysics>();
            g = m_graphicsPage.As<SPageFileGraphic>();
            s = m_staticPage.As<SPageFileStatic>();
            for (int i = 0; i < 5; i++)
                s->carModel[i] = "ks_gt"[i];
            // A non-zero maxFuel is needed: with it set to 0, Update returns false, as
            // PagesGiveTheirValues checks.
            s->maxFuel = 90f;
            s->sectorCount = 3;
        }

        public void Dispose()
        {
            m_physicsPage.Dispose();
            m_graphicsPage.Dispose();
            m_staticPage.Dispose();
        }

        /// <summary>
        /// Fails the test if the fetcher reports no data.
        /// </summary>
        UpdateData Update(DataFetcherBase fetcher)
        {
            var data = new UpdateData();
            Assert.True(fetcher.Update(ref data, ref m_working));
            return data;
        }

        [Fact]
        public void PagesGiveTheirValues()
        {
            Assert.True(m_fetcher.Start());
            s->maxFuel = 0f;
            var empty = new UpdateData();
            Assert.False(m_fetcher.Update(ref empty, ref m_working));

            s->maxFuel = 90f; s->maxRpm = 8500; s->numVehicles = 12; s->trackSPlineLength = 5800f;
            p->rpms = 6400; p->gear = 4; p->velocity[0] = 30f; p->velocity[2] = 40f; p->fuel = 42.5f;
            p->clutch = 0.25f; p->brakeBias = 0.58f; p->drsAvailable = 1; p->drsEnabled = 1;
            p->wheelPressure[0] = 27f; p->tyreCoreTemp[3] = 85f; p->brakeTemp[1] = 420f; p->tyreWear[2] = 98f;
            g->currentTime = 61250; g->lastTime = 92500; g->bestTime = 91000; g->completedLaps = 3; g->numberOfLaps = 20;
            g->position = 4; g->isInPitLane = 1; g->normalizedCarPosition = 0.25f;
            var data = Update(m_fetcher);
            m_fetcher.Dismiss();

            Assert.Equal("ks_gt", data.CarModel);
            // Raw gear 4 is reported as 3, DRS available plus enabled as 2, and position and lap
            // counts pass through.
            Assert.Equal(new[] { 8500, 6400, 3, 2, 12, 4, 3, 20 }, new[] { data.MaxRPM, data.Rpm, data.Gear, data.DRS, data.NumberOfCars, data.Position, data.CompletedLaps, data.TotalLaps });
            // Speed 50 is the length of velocity (30, 0, 40); clutch 0.25 becomes 1 − 0.25 = 0.75;
            // wear 98 becomes 0.98; the millisecond times 61250, 92500 and 91000 become seconds.
            Assert.Equal(new[] { 50f, 42.5f, 90f, 0.75f, 0.58f, 85f, 420f, 0.98f, 61.25f, 92.5f, 91f },
                new[] { data.MetersPerSecond, data.Fuel, data.FuelCapacity, data.Clutch, data.BrakeBias, data.TyreTemp_RR, data.BrakeTemp_FR, data.TyreWear_RL, data.LapTimeCurrentF, data.lapTimePrevious, data.lapTimeBest });
            // 186.16 / 27 ≈ 6.895, the psi-to-kPa factor.
            Assert.Equal(186.16, Math.Round(data.TyrePressure_FL, 2));
            // isInPitLane = 1 both turns the limiter flag on and is copied to
            // WorkingData.InPitLane.
            Assert.True(data.PitLimiterOn);
            Assert.Equal(1, m_working.InPitLane);
            Assert.Equal(5800f, m_working.TrackLength);
            Assert.Equal(0.25f, m_working.DistanceIntoLap);
        }

        /// <summary>
        /// Session values pass through unchanged; flags 0 to 4 map to None, Blue, Yellow, Black and
        /// White, and 5 falls back to None.
        /// </summary>
        [Theory]
        [InlineData(-1, 0, -1, FlagType.None)]
        [InlineData(0, 1, 0, FlagType.Blue)]
        [InlineData(1, 2, 1, FlagType.Yellow)]
        [InlineData(2, 3, 2, FlagType.Black)]
        [InlineData(2, 4, 2, FlagType.White)]
        [InlineData(2, 5, 2, FlagType.None)]
        public void SessionAndFlagAreMapped(int session, int flag, int sessionType, FlagType flagType)
        {
            Assert.True(m_fetcher.Start());
            g->session = session;
            g->flag = flag;
            var data = Update(m_fetcher);
            m_fetcher.Dismiss();
            Assert.Equal(sessionType, data.SessionType);
            Assert.Equal(flagType, data.Flag);
        }

        [Fact]
        public void RunningSplitComparesSectorsWithTheBestLap()
        {
            Assert.True(m_fetcher.Start());
            // The first three updates complete a lap with sectors of 30000, 31000 and 32000 ms and
            // give 0; since lastTime equals bestTime, that lap becomes the reference, so sector 1
            // at 29500 gives −0.5 s and sector 2 at 31200 gives (29500 + 31200) − (30000 + 31000)
            // = −300 ms, a cumulative split.
            var splits = new[] { (1, 30000), (2, 31000), (0, 32000), (1, 29500), (2, 31200) }.Select(sector =>
            {
                g->currentSector = sector.Item1;
                g->lastSectorTime = sector.Item2;
                g->lastTime = g->bestTime = 93000;
                return Update(m_fetcher).SplitTimePB;
            }).ToArray();
            m_fetcher.Dismiss();
            Assert.Equal(new[] { 0f, 0f, 0f, -0.5f, -0.3f }, splits);
        }

        [Fact]
        public void MaxRpmFallsBackToTheHighestRpmSeen()
        {
            Assert.True(m_fetcher.Start());
            // The static page's maxRpm stays 0 here, so MaxRPM is the highest rpm so far: 5000,
            // then 7000, and still 7000 after a drop to 6000.
            var maxRpm = new[] { 5000, 7000, 6000 }.Select(rpm => { p->rpms = rpm; return Update(m_fetcher).MaxRPM; }).ToArray();
            m_fetcher.Dismiss();
            Assert.Equal(new[] { 5000, 7000, 7000 }, maxRpm);
        }

        [Fact]
        public void RecordingIsReplayedByTestDataRoundAndRound()
        {
            var files = new[] { "physics.bin", "graphics.bin", "static.bin" }.Select(name => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name)).ToArray();
            // Any files already beside the test binary are held in memory and written back in the
            // finally block.
            var shipped = files.Select(file => File.Exists(file) ? File.ReadAllBytes(file) : null).ToArray();
            try
            {
                foreach (var file in files)
                    File.Delete(file);
                var replay = new TestDataFetcher();
                // With no recording files, Start fails.
                Assert.False(replay.Start());

                // With bRecordData set, each update appends the current pages to the files, so
                // three updates give three physics pages and three static pages.
                m_fetcher.bRecordData = true;
                Assert.True(m_fetcher.Start());
                foreach (int rpm in new[] { 1000, 2000, 3000 })
                {
                    p->rpms = rpm;
                    Update(m_fetcher);
                }
                m_fetcher.Dismiss();
                var recorded = File.ReadAllBytes(files[0]);
                Assert.Equal(3 * sizeof(SPageFilePhysics), recorded.Length);
                var page = new byte[sizeof(SPageFilePhysics)];
                Marshal.Copy((IntPtr)p, page, 0, page.Length);
                // The last recorded frame equals the page as it is now, after rpm 3000.
                Assert.Equal(page, recorded.Skip(2 * page.Length).ToArray());
                Assert.Equal((long)3 * sizeof(SPageFileStatic), new FileInfo(files[2]).Length);

                Assert.True(replay.Start());
                var replayed = Enumerable.Range(0, 4).Select(i => Update(replay).Rpm).ToArray();
                replay.Dismiss();
                // Three recorded frames replayed four times wrap back to the first.
                Assert.Equal(new[] { 1000, 2000, 3000, 1000 }, replayed);
            }
            finally
            {
                for (int i = 0; i < files.Length; i++)
                    if (shipped[i] != null)
                        File.WriteAllBytes(files[i], shipped[i]);
            }
        }
    }

    public unsafe class SimBinLegacyFetcherTests
    {
        [Fact]
        public void Gtr2PageGivesItsValues()
        {
            using (var page = new SharedPage("$gtr2$", 180))
            {
                var fetcher = new GTR2DataFetcher();
                Assert.True(fetcher.Start());
                var data = new UpdateData();
                var working = new WorkingData();
                // Before any field is written, Update returns false.
                Assert.False(fetcher.Update(ref data, ref working));

                var d = page.As<SimBinData>();
                d->maxEngineRPMradians = 900f; d->engineRPMradians = 600f; d->gear = 3; d->speedMetersPerSecond = 55f;
                d->fuelCapacity = 100f; d->fuelLeft = 40f; d->lastLapTime = 101.5f; d->lapsCompleted = 5; d->racePosition = 2;
                d->waterTemp = 90f; d->tyreTempLeft[1] = 80f; d->tyreTempCenter[1] = 85f; d->tyreTempRight[1] = 93f;
                Assert.True(fetcher.Update(ref data, ref working));
                fetcher.Dismiss();

                // RPM fields are in radians per second: 900 × 60 / 2π ≈ 8594.4 gives 8594 and 600
                // × 60 / 2π ≈ 5729.6 gives 5730, so the result is rounded, not truncated.
                Assert.Equal(new[] { 8594, 5730, 3, 5, 2 }, new[] { data.MaxRPM, data.Rpm, data.Gear, data.CompletedLaps, data.Position });
                // TyreTemp_FR averages index 1 of the three tyre arrays: (80 + 85 + 93) / 3 = 86.
                Assert.Equal(new[] { 55f, 100f, 40f, 101.5f, 90f, 86f }, new[] { data.MetersPerSecond, data.FuelCapacity, data.Fuel, data.lapTimePrevious, data.WaterTemp, data.TyreTemp_FR });
            }
        }
    }
}
