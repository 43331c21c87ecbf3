using System;
using System.Diagnostics;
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
        static bool Receive(NetClient client, Func<NetIncomingMessage, bool> wanted)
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
        public void MonitorAnnouncesTheRunningGameAndItsReaderReachesAClient()
        {
            using (var probe = new UdpClient(0))
                DashServer.Properties.Settings.Default["Port"] = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            DashServerProgram.m_Server = new Server();
            DashServerProgram.m_Server.Start();
            var client = new NetClient(new NetPeerConfiguration("DashPanel"));
            client.Start();
            client.Connect("127.0.0.1", (int)DashServer.Properties.Settings.Default["Port"]);

            string gameDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(gameDir);
            File.Copy("/bin/sleep", Path.Combine(gameDir, "acs"));
            using (var physics = new SharedPage("Local\\acpmf_physics", sizeof(SPageFilePhysics)))
            using (var graphics = new SharedPage("Local\\acpmf_graphics", sizeof(SPageFileGraphic)))
            using (var statics = new SharedPage("Local\\acpmf_static", sizeof(SPageFileStatic)))
            using (Process game = Process.Start(Path.Combine(gameDir, "acs"), "60"))
            {
                statics.As<SPageFileStatic>()->maxFuel = 60f;
                physics.As<SPageFilePhysics>()->rpms = 7300;
                physics.As<SPageFilePhysics>()->gear = 5;
                Global.RunningGame = GameType.None;
                var monitor = new ProcessMonitor();
                monitor.StartMonitorThread();
                try
                {
                    Assert.True(Receive(client, m => m.ReadInt32() == 2 && m.ReadByte() == (byte)GameType.AssettoCorsa));
                    var update = new UpdateData();
                    Assert.True(Receive(client, m => { if (m.ReadInt32() == 1) MessageUpdate.Read(ref m, ref update, true); return update.Rpm == 7300; }));
                    Assert.Equal(4, update.Gear);
                    using (var published = MemoryMappedFile.OpenExisting("dpsmmf"))
                    using (var view = published.CreateViewStream())
                        Assert.Equal(7300, ((UpdateData)new BinaryFormatter().Deserialize(view)).Rpm);
                }
                finally
                {
                    game.Kill();
                    game.WaitForExit();
                    while (Global.RunningGame != GameType.None)
                        Thread.Sleep(50);
                    monitor.StopMonitorThread();
                    client.Shutdown("");
                    DashServerProgram.m_Server.Stop();
                }
            }
            Directory.Delete(gameDir, true);
        }

        [Fact]
        public void SetAverageFrameTimeIgnoresMinusOneAndTheSameValueAndClampsBelowOne()
        {
            var reader = new DataReaderBase { parentServer = new Server() };
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            foreach (int frameTime in new[] { -1, 33, 50, 0 })
                reader.SetAverageFrameTime(frameTime);
            Console.SetOut(console);

            Assert.Equal(1, reader.sleepTime);
            Assert.Equal("SleepTime changed: 50\nSleepTime changed: 1\n", log.ToString().Replace("\r", ""));
        }

        [Fact]
        public void PluginUpdaterCopiesThePluginToTheInstallTheRegistryNames()
        {
            const string key = "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\Steam App 339790";
            // The paths as PluginUpdater builds them: the backslashes are folders on Windows, part of the file names on Linux.
            string install = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string plugin = AppDomain.CurrentDomain.BaseDirectory + "Plugins\\DashPanel_RF1.dll";
            string installed = install + "\\Plugins\\DashPanel_RF1.dll";
            Directory.CreateDirectory(Path.GetDirectoryName(plugin));
            Directory.CreateDirectory(Path.GetDirectoryName(installed));
            File.WriteAllText(plugin, "plugin");
            Registry.SetValue("HKEY_LOCAL_MACHINE\\" + key, "InstallLocation", install);
            try
            {
                PluginUpdater.CheckUpdatePlugins();
                Assert.Equal("plugin", File.ReadAllText(installed));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(key);
                File.Delete(installed);
                File.Delete(plugin);
            }
        }
    }
}
