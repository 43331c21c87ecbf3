/*
 * Allocates the collections a WorkingData needs: an empty driver list and four three-element float
 * arrays, each filled with -1. Because the struct is passed by ref, the caller's copy is the one
 * filled in.
 */
using System.Collections.Generic;

namespace Shared
{
    public static class InitWorkingData
    {
        public static void Init(ref WorkingData workingDataRef)
        {
            workingDataRef.DriverInfoList = new List<DriverInfo>();

            workingDataRef.BestLapSectors = new float[3] { -1, -1, -1 };
            workingDataRef.CurrentLapSectors = new float[3] { -1, -1, -1 };
            workingDataRef.SessionBestLapSectors = new float[3] { -1, -1, -1 };
            workingDataRef.PlayerCoordinates = new float[3] { -1, -1, -1 };
        }
    }
}
