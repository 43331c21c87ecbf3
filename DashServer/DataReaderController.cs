/*
 * Runs one game reader on a background thread. Starting creates the reader type registered for the
 * game in Global.GameInfoDictionary, gives it the server and runs its Start. Stopping clears the
 * reader's bContinue flag and joins the thread. bIsRunning records which of the two was called
 * last.
 */
using Shared;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DashServer
{
	public class DataReaderController
	{
		public bool bIsRunning = false;

		Thread m_DataReaderThread;
		DataReaderBase m_DataReader;

		public void StartReaderThread(GameType GameType, Server server)
		{
			m_DataReader = Activator.CreateInstance(Global.GameInfoDictionary[GameType].Reader) as DataReaderBase;
			m_DataReader.parentServer = server;

			m_DataReaderThread = new Thread(m_DataReader.Start);
			m_DataReaderThread.IsBackground = true;
			m_DataReaderThread.Name = GameType.ToString() + "Reader";
			m_DataReaderThread.Start();

			bIsRunning = true;

			DashServerProgram.Output(GameType.ToString() + " reader thread started", false);
		}

		public void StopReaderThread()
		{
			if (m_DataReader != null)
				m_DataReader.bContinue = false;

			m_DataReaderThread.Join();

			bIsRunning = false;
		}
	}
}
