/*
 * Runs the server end to end. A Lidgren dash client connects to a Server bound to a free port, and
 * the test data reader's frames must reach both that client and the dpsmmf memory-mapped file. Two
 * other tests check how DataReaderBase changes its sleep time and that PluginUpdater copies a
 * plugin to each install listed in the registry. Static program state set by a test is reset in
 * its finally block, because later tests read the same statics.
 */
using System;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using DashServer;
using Lidgren.Network;
using Microsoft.Win32;
using Shared;
using Xunit;

// The program's statics (Global.RunningGame, SessionData, DashServerProgram.m_Server) and the shared pages are
// used by many tests: none run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DashPanel.Tests
{
    public unsafe class ServerTests
    {
        // Starts DashServerProgram.m_Server on a free port and connects a dash client to it.
        internal static NetClient StartServerAndConnect()
        {
            // Binding to port 0 lets the OS pick a free port. The probe closes at the end of the
            // using block, so the server can bind that port next.
            using (var probe = new UdpClient(0))
                DashServer.Properties.Settings.Default["Port"] = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            DashServerProgram.m_Server = new Server();
            DashServerProgram.m_Server.Start();
            var client = new NetClient(new NetPeerConfiguration("DashPanel"));
            client.Start();
            client.Connect("127.0.0.1", (int)DashServer.Properties.Settings.Default["Port"]);
            return client;
        }

        /// <summary>
        /// Polls the client for up to 15 seconds, sleeping 10 ms whenever nothing is queued.
        /// Messages other than Data, such as connection status, are dropped. It returns true at the
        /// first message wanted accepts, and false on time-out.
        /// </summary>
        internal static bool Receive(NetClient client, Func<NetIncomingMessage, bool> wanted)
        {
            for (DateTime end = DateTime.Now.AddSeconds(15); DateTime.Now < end; )
            {
                NetIncomingMessage message = client.ReadMessage();
                if (message == null)
                    Thread.Sleep(10);
                else if (message.MessageType == NetIncomingMessageType.Data && wanted(message))
                    return true;
            }
            return false;
        }

        [Fact]
        public void TestDataReaderReachesAClientAndTheSharedMemory()
        {
            NetClient client = StartServerAndConnect();
            Global.RunningGame = GameType.TestData;
            var reader = new DataReaderController();
            reader.StartReaderThread(GameType.TestData, DashServerProgram.m_Server);
            try
            {
                // The shipped recording: rpm 4200 in gear 2 on its first frame.
                var update = new UpdateData();
                // Only messages whose first int is 1 are read into update. Others leave it
                // unchanged, so the check falls back to the last frame read.
                Assert.True(Receive(client, m => { if (m.ReadInt32() == 1) MessageUpdate.Read(ref m, ref update, true); return update.Rpm == 4200; }));
                Assert.Equal(2, update.Gear);
                Assert.Equal("ks_mazda_mx5_cup", update.CarModel);
                // The same frame is also published in the dpsmmf map as a
                // BinaryFormatter-serialised UpdateData, read here from the start of the view.
                using (var published = MemoryMappedFile.OpenExisting("dpsmmf"))
                using (var view = published.CreateViewStream())
                    Assert.Equal("ks_mazda_mx5_cup", ((UpdateData)new BinaryFormatter().Deserialize(view)).CarModel);
            }
            finally
            {
                // Runs even when an assert fails, so neither the reader thread nor the server
                // outlives the test, and the static game type is set back to None.
                reader.StopReaderThread();
                Global.RunningGame = GameType.None;
                client.Shutdown("");
                DashServerProgram.m_Server.Stop();
            }
        }

        [Fact]
        public void SetAverageFrameTimeIgnoresMinusOneAndTheSameValueAndClampsBelowOne()
        {
            // A Server that is never started is all parentServer needs here.
            var reader = new DataReaderBase { parentServer = new Server() };
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Console output is captured so the log lines can be read, then restored before the
            // asserts.
            Console.SetOut(log);
            // −1 is ignored, and 33 gives no line because it matches the value already in use. 50
            // is logged, and 0 is clamped to 1 and logged.
            foreach (int frameTime in new[] { -1, 33, 50, 0 })
                reader.SetAverageFrameTime(frameTime);
            Console.SetOut(console);

            Assert.Equal(1, reader.sleepTime);
            // Carriage returns are stripped so the comparison holds with either line ending.
            Assert.Equal("SleepTime changed: 50\nSleepTime changed: 1\n", log.ToString().Replace("\r", ""));
        }

        [Fact]
        public void PluginUpdaterCopiesThePluginToEachInstallTheRegistryNamesPastAWriteProtectedOne()
        {
            const string key = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 431600";
            const string protectedKey = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 339790";
            // The paths as PluginUpdater builds them: the backslashes are folders on Windows, part of the file names on Linux.
            string install = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string plugin = AppDomain.CurrentDomain.BaseDirectory + "Plugins\\DashPanel_RF1.dll";
            string installed = install + "\\Plugins\\DashPanel_RF1.dll";
            Directory.CreateDirectory(Path.GetDirectoryName(plugin));
            Directory.CreateDirectory(Path.GetDirectoryName(installed));
            File.WriteAllText(plugin, "plugin");
            Registry.SetValue("HKEY_LOCAL_MACHINE\\" + key, "InstallLocation", install);
            // Listed first; no file can be made in /sys, not even by root.
            Registry.SetValue("HKEY_LOCAL_MACHINE\\" + protectedKey, "InstallLocation", "/sys/DashPanel");
            try
            {
                // The copy into the protected entry's folder cannot succeed, yet the file is still
                // expected to arrive in install, which the test lists second.
                PluginUpdater.CheckUpdatePlugins();
                Assert.Equal("plugin", File.ReadAllText(installed));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
                Registry.LocalMachine.DeleteSubKeyTree(protectedKey);
                File.Delete(installed);
                File.Delete(plugin);
            }
        }
    }
}
