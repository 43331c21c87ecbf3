using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using DashServer;
using Lidgren.Network;
using Shared;
using Xunit;

namespace DashPanel.Tests
{
    // Each game family as a user runs it: the game stand-in plays its sample under the game's process name (a copy of
    // mono, as stubs/GameStandIn/run-game.sh does), a reader sends the frames through the Server to a connected client.
    public class GameStandInTests
    {
        /// <summary>
        /// Resolved against the test binaries' folder, so it depends on how deep that folder sits
        /// in the tree.
        /// </summary>
        static readonly string StandIn = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/GameStandIn"));

        // True when an update with the sample's last rpm and gear reaches the client between start and stop,
        // after the game was announced (type 2) when awaitAnnouncement is set.
        static bool Play(string game, string sample, GameType type, Action start, Action stop, int rpm, int gear, string[] maps, bool awaitAnnouncement = false)
        {
            NetClient client = ServerTests.StartServerAndConnect();
            // Started as the named copy itself: Mono keeps the name a child had when it started (bash for the script).
            string gameDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The copy takes the first process name the game lists, which is the name the reader
            // and monitor see.
            string processName = Path.Combine(gameDir, Global.GameInfoDictionary[type].ProcessNames[0]);
            Directory.CreateDirectory(gameDir);
            File.Copy("/usr/bin/mono", processName);
            Process standIn = Process.Start(new ProcessStartInfo(processName,
                StandIn + "/bin/Debug/net48/GameStandIn.exe " + game + " " + StandIn + "/samples/" + sample + ".txt") { UseShellExecute = false });
            try
            {
                start();
                var update = new UpdateData();
                return ServerTests.Receive(client, m =>
                {
                    // A type 2 message carries a game as one byte; the flag stays set until one
                    // names this game, then stays cleared.
                    if (m.ReadInt32() == 2)
                    {
                        awaitAnnouncement &= m.ReadByte() != (byte)type;
                        return false;
                    }
                    // Every other message is read as a full update.
                    MessageUpdate.Read(ref m, ref update, true);
                    // A match before the announcement does not count, so the monitor test needs
                    // both.
                    return update.Rpm == rpm && update.Gear == gear && !awaitAnnouncement;
                });
            }
            finally
            {
                // Killed before stop(), so the monitor can see the game gone and clear the running
                // game.
                standIn.Kill();
                standIn.WaitForExit();
                stop();
                client.Shutdown("");
                // Stopped so the next test can start a new server on a new port.
                DashServerProgram.m_Server.Stop();
                // A killed stand-in leaves its names in the kernel32 stand-in's shared memory.
                foreach (string map in maps)
                    File.Delete("/dev/shm/" + map);
                // Also removes the copy of mono.
                Directory.Delete(gameDir, true);
            }
        }

        [Theory]
        [InlineData("iracing", "iracing", GameType.iRacing, 4200, 2, "Local_IRSDKMemMapFileName", "sem.Local_IRSDKDataValidEvent")]
        [InlineData("race07", "simbin", GameType.Race, 5000, 3, "$race07$")]
        [InlineData("r3e", "r3e", GameType.RRRE, 5500, 3, "$R3E")]
        [InlineData("pcars", "pcars", GameType.PCARS, 6500, 4, "$pcars$")]
        [InlineData("rf2", "rfactor", GameType.rF2, 6100, 4, "$DashPanel_rFactor$")]
        [InlineData("beamng", "outgauge", GameType.BeamNG, 4300, 1)]
        [InlineData("f1", "codemasters", GameType.F1Series, 7600, 4)]
        public void ReaderSendsTheGamesFramesToAClient(string game, string sample, GameType type, int rpm, int gear, params string[] maps)
        {
            var reader = new DataReaderController();
            // The reader is started without the monitor, so the running game is set by hand and
            // reset to None on stop.
            Global.RunningGame = type;
            Assert.True(Play(game, sample, type, () => reader.StartReaderThread(type, DashServerProgram.m_Server),
                () => { reader.StopReaderThread(); Global.RunningGame = GameType.None; }, rpm, gear, maps));
        }

        [Fact]
        public void MonitorFindsAndAnnouncesAssettoCorsaByItsProcessName()
        {
            // ProcessMonitor.bContinue is static: a monitor stopped before this one left it false.
            FieldInfo monitoring = typeof(ProcessMonitor).GetField("bContinue", BindingFlags.NonPublic | BindingFlags.Static);
            // Set back to true so the monitor started next runs.
            monitoring.SetValue(null, true);
            var monitor = new ProcessMonitor();
            Assert.True(Play("ac", "ac", GameType.AssettoCorsa, monitor.StartMonitorThread, () =>
            {
                Assert.True(SpinWait.SpinUntil(() => Global.RunningGame == GameType.None, 5000));
                monitor.StopMonitorThread();
                // Left true for the next monitor test.
                monitoring.SetValue(null, true);
            }, 7400, 4, new[] { "Local_acpmf_physics", "Local_acpmf_graphics", "Local_acpmf_static" }, true));
        }
    }
}
