/*
 * Runs a game data polling loop on a reader thread. A fetcher is created from the given type and
 * started within a retry window. Each pass then asks it for fresh UpdateData, passes the result
 * through SessionData, writes it to SharedMemory and broadcasts it as an unreliable Lidgren
 * message. The loop runs until bContinue is cleared from another thread, and SetAverageFrameTime
 * changes the pause between passes. On exit the fetcher is dismissed and one final empty update is
 * sent.
 */
using Lidgren.Network;
using Shared;
using System;
using DataReaders;
using System.Threading;

namespace DashServer
{
	public class DataReaderBase
	{
		public Server parentServer;

		public virtual void Start() {}

		public delegate bool CheckStatusFunction(ref UpdateData updateData);

		public void ReadData(Type fetcherType, CheckStatusFunction checkStatusFunction)
		{
			try
			{
				if (parentServer == null)
				{
					DashServerProgram.Output("Server is stopped exiting data reader!", false);
					return;
				}

				var dataFetcher = Activator.CreateInstance(fetcherType) as DataFetcherBase;

				// Start is retried until it returns true or 60 seconds pass; on failure bContinue
				// is cleared, so the loop never runs.
				if (!HelperFunctions.RetryUntilSuccessOrTimeout(() => dataFetcher.Start(), TimeSpan.FromSeconds(60)))
				{
					parentServer.Output("Create file mapping failed!");
					bContinue = false;
					dataFetcher.Dismiss();
					return;
				}

				UpdateData updateData = new UpdateData();
				WorkingData workingData = new WorkingData();
				InitWorkingData.Init(ref workingData);
				workingData.RunningGame = Global.RunningGame;

				while (bContinue)
				{
					try
					{
						if (dataFetcher.Update(ref updateData, ref workingData))
						{
							SessionData.ProcessData(ref updateData, ref workingData);
						}
						else
						{
							// When the fetcher reports no data, a fresh UpdateData replaces the
							// old one and session state is reset, so stale values are not written
							// or sent.
							updateData = new UpdateData();
							SessionData.Reset(ref workingData);
						}
						SharedMemory.Write(ref updateData);

						NetOutgoingMessage message = parentServer.CreateMessage();
                        MessageUpdate.Write(ref message, ref updateData);
						if (parentServer != null)
							parentServer.SendMessage(ref message, NetDeliveryMethod.Unreliable);

						// sleepTime defaults to 33 ms, which gives about 30 passes per second.
						Thread.Sleep(sleepTime);
					}
					catch (Exception e)
					{
						// An exception in one pass is logged and the loop carries on with the next
						// pass.
						parentServer.Output(e.Message);
					}
				}
				dataFetcher.Dismiss();
				if (parentServer != null)
				{
					UpdateData emptyUpdate = new UpdateData();
					NetOutgoingMessage message = parentServer.CreateMessage();
                    MessageUpdate.Write(ref message, ref emptyUpdate);
					parentServer.SendMessage(ref message, NetDeliveryMethod.Unreliable);
				}
			}
			catch (Exception e)
			{
				DashServerProgram.ReportException(e);
			}
		}

		public bool bContinue = true;

		public int sleepTime = 33;

		public void SetAverageFrameTime(int frameTime)
		{
		    // -1 is ignored, and so is an unchanged value, so only real changes are logged.
		    // Anything below 1 is clamped, e.g. 0 becomes 1 ms.
		    if ((frameTime == -1) || (frameTime == sleepTime))
		        return;

		    if (frameTime < 1)
		        frameTime = 1;

			sleepTime = frameTime;

			parentServer.Output("SleepTime changed: " + sleepTime);
		}
	}
}
