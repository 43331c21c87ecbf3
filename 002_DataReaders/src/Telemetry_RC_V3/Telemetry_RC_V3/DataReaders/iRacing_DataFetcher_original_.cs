using System;
using System.Threading;

using Shared;

namespace DataReaders
{
  public class iRacing_DataFetcher_OLD
  {
    unsafe sbyte* g_data = null;
    Int32 g_nData = 0;
    Int32 rpmIDX;
    Int32 speedIDX;
    Int32 gearIDX;
    Int32 fuelIDX;
    Int32 currentLapTimeIDX;

    unsafe irsdk_varHeader *recevedData;

    unsafe public bool Start()
    {
      if (!Module1.irsdk_waitForDataReady(16, g_data))
      {
        do
        {
          Thread.Sleep(100);

        }
        while (!Module1.irsdk_waitForDataReady(16, g_data));
      }
      return true;
    }

    unsafe public void Dismiss()
    {
      if(g_data != null)
        Module1.delete(g_data);

      g_data = null;

      Module1.irsdk_shutdown();
      Module1.timeEndPeriod(1);
    }

    unsafe public iRacing_DataFetcher_OLD()
    {
      g_data = null;
      g_nData = 0;
    }
  }
}
