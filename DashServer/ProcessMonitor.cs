/*
 * Detects which supported game is running and keeps a matching reader thread alive. A background
 * thread polls once a second. While nothing is tracked, it searches every process name in
 * Global.GameInfoDictionary; once a game is found, it only checks that one process name until it
 * disappears. Finding a game sets Global.RunningGame, optionally raises the game's process
 * priority from settings, and starts a DataReaderController. Losing it resets the state and stops
 * the reader. Each pass also broadcasts the current game type when the server is ready.
 */
using Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace DashServer
{
	public class ProcessMonitor
	{
		System.Threading.Thread m_ProcessMonitorThread;

		public void StartMonitorThread()
		{
			m_ProcessMonitorThread = new System.Threading.Thread(ReadSupportedProcess);
			m_ProcessMonitorThread.IsBackground = true;
			m_ProcessMonitorThread.Name = "ProcessMonitor";
			m_ProcessMonitorThread.Start();
		}

		public void StopMonitorThread()
		{
			if (m_ProcessMonitorThread != null)
				bContinue = false;

			m_ProcessMonitorThread.Join();
		}

        /// <summary>
        /// Returns true at the first process name with a live process, after recording the game and
        /// the name. Priority is applied only to the first process of that name. A Win32Exception
        /// is reported with a hint about administrator rights, but the game still counts as found.
        /// </summary>
        private bool SearchProcesses()
        {
            foreach (KeyValuePair<GameType, GameInfo> kvp in Global.GameInfoDictionary)
            {
                foreach (string procName in kvp.Value.ProcessNames)
                {
                    Process[] processByName = Process.GetProcessesByName(procName);

                    if (processByName.Length > 0)
                    {
                        Global.RunningGame = kvp.Key;
                        RunningProcess = procName;

                        DashServerProgram.Output(kvp.Value.GameName + " running", false);

                        if ((bool)Properties.Settings.Default["UseRaisePriority"])
                        {
                            try
                            {
                                processByName[0].PriorityClass = (ProcessPriorityClass)Properties.Settings.Default["Priority"];
                                DashServerProgram.Output("Set " + processByName[0].ProcessName + " to priority " + processByName[0].PriorityClass, false);
                            }
                            catch (System.ComponentModel.Win32Exception e)
                            {
                                DashServerProgram.ReportException(e);
                                DashServerProgram.Output("DashPanel Server needs to be run with Administrator privileges to raise the process priority.", false);
                                return true;
                            }
                            catch (Exception e)
                            {
                                DashServerProgram.ReportException(e);
                            }
                        }
                        return true;
                    }
                }
            }

            return false;
        }

		public void ReadSupportedProcess()
		{
			try
			{
				DataReaderController DataReader = new DataReaderController();

				while (bContinue)
				{
					// An empty RunningProcess means no game is tracked, which selects a full
					// search instead of a liveness check.
					if (RunningProcess != "")
					{
						if (Process.GetProcessesByName(RunningProcess).Length == 0)
						{
							RunningProcess = "";
							Global.RunningGame = GameType.None;

							DataReader.StopReaderThread();
						}
					}
                    else
                    {
                        if (SearchProcesses())
                        {
                            if (DataReader.bIsRunning)
                                break;

                            DataReader.StartReaderThread(Global.RunningGame, DashServerProgram.m_Server);
                        }
                    }

					if (DashServerProgram.IsServerReady())
                    {
                        var message = DashServerProgram.m_Server.CreateMessage();
                        // Message layout is an int 2 followed by the GameType as one byte, sent
                        // reliably but unordered.
                        message.Write(2);
                        message.Write((byte)Global.RunningGame);
                        DashServerProgram.m_Server.SendMessage(ref message, Lidgren.Network.NetDeliveryMethod.ReliableUnordered);
                    }

					System.Threading.Thread.Sleep(1000);
				}
			}
			catch (Exception e)
			{
				DashServerProgram.ReportException(e);
			}
		}

		string RunningProcess = "";
		/// <summary>
		/// The flag is static, so clearing it in StopMonitorThread ends the loop of every instance.
		/// </summary>
		static bool bContinue = true;
	}
}
