/*
 * Computes rF2 split times each time the car enters a new sector, for the sector just finished,
 * against the personal best, an optimal lap built from the fastest single sectors seen, and the
 * session best. Sector values from WorkingData are treated as cumulative times into the lap, and
 * the last sector is judged with whole lap times instead. Reset must run first, since it creates
 * the optimal-sector array; outputs keep their last values between sector changes.
 */
using Shared;

namespace DashServer
{
    class Splits
    {
        /// <summary>
        /// Fastest single sector times this session, -1 while unset.
        /// </summary>
        private static float[] OptimalLapSectors;
        private static int lastRecordedSector;
        /// <summary>
        /// Best previous-lap time seen at the line, and the session best lap copied on the last
        /// call, both -1 until known.
        /// </summary>
        private static float currentPersonalBestLap, currentSessionBestLap;

        public static void Reset()
        {
            // -1 makes the first call count as a sector change.
            lastRecordedSector = -1;
            currentPersonalBestLap = -1;
            currentSessionBestLap = -1;
            OptimalLapSectors = new float[] { -1f, -1f, -1f };
        }

        public static void CalculateSplits(ref UpdateData updateData, ref WorkingData workingData)
        {
            if (Global.RunningGame != GameType.rF2)
                return;

            int currentSector = updateData.CurrentSector;

            if (lastRecordedSector != currentSector)
            {
                lastRecordedSector = currentSector;

                int sectorToUse = -1;
                // E.g. CurrentSector 1 means sector 0 just ended, and 0 means a lap ended, so the
                // finished sector is index 2.
                if (lastRecordedSector != 0)
                {
                    // normal case, just return previous sector
                    sectorToUse = lastRecordedSector - 1;
                }
                else
                {
                    // for the last sector, take the third
                    sectorToUse = 2;
                }

                if (!workingData.LapValid)
                {
                    updateData.SplitTimePB = 0f;
                    updateData.SplitTimeOptimal = 0f;
                    updateData.SplitTimeSessionBest = 0f;
                    return;
                }

                // PB
                if (workingData.BestLapSectors[sectorToUse] > 0.0f && workingData.CurrentLapSectors[sectorToUse] > 0f)
                {
                    if (sectorToUse == 2)
                    {
                        if (currentPersonalBestLap != -1)
                        {
                            // E.g. a best of 92.0 and a previous lap of 91.5 give -0.5, then 91.5
                            // becomes the best; the first lap only sets the best.
                            updateData.SplitTimePB = updateData.lapTimePrevious - currentPersonalBestLap;
                        }
                        if (updateData.lapTimePrevious < currentPersonalBestLap || currentPersonalBestLap == -1)
                        {
                            currentPersonalBestLap = updateData.lapTimePrevious;
                        }
                    }
                    else
                    {
                        updateData.SplitTimePB = workingData.CurrentLapSectors[sectorToUse] - workingData.BestLapSectors[sectorToUse];
                    }
                }
                else
                {
                    updateData.SplitTimePB = 0f;
                }

                // Optimal
                if (workingData.CurrentLapSectors[sectorToUse] > 0f)
                {
                    // Single sector time from cumulative values; e.g. 30.1, 61.0 and 92.4 give
                    // 31.4 for the third sector.
                    float Optimal_Sector_Time = 0.0f;
                    if (sectorToUse == 0)
                        Optimal_Sector_Time = workingData.CurrentLapSectors[0];
                    if (sectorToUse == 1)
                        Optimal_Sector_Time = workingData.CurrentLapSectors[1] - workingData.CurrentLapSectors[0];
                    if (sectorToUse == 2)
                        Optimal_Sector_Time = workingData.CurrentLapSectors[2] - workingData.CurrentLapSectors[1];

                    if (OptimalLapSectors[sectorToUse] > 0.0f)
                    {
                        updateData.SplitTimeOptimal = Optimal_Sector_Time - OptimalLapSectors[sectorToUse];
                    }
                    // Keeps the faster time; the split above uses the value from before this
                    // update.
                    if (Optimal_Sector_Time < OptimalLapSectors[sectorToUse] || OptimalLapSectors[sectorToUse] == -1)
                    {
                        OptimalLapSectors[sectorToUse] = Optimal_Sector_Time;
                    }
                }
                else
                {
                    updateData.SplitTimeOptimal = 0f;
                }

                // SessionBest
                if (workingData.CurrentLapSectors[sectorToUse] > 0.0f && workingData.SessionBestLapSectors[sectorToUse] > 0.0f)
                {
                    if (sectorToUse == 2)
                    {
                        // Uses the session best copied on an earlier call, since the copy at the
                        // end of this method runs after this comparison.
                        if (currentSessionBestLap > 0)
                        {
                            updateData.SplitTimeSessionBest = updateData.lapTimePrevious - currentSessionBestLap;
                        }
                    }
                    else
                    {
                        updateData.SplitTimeSessionBest = workingData.CurrentLapSectors[sectorToUse] - workingData.SessionBestLapSectors[sectorToUse];
                    }
                }
                else
                {
                    updateData.SplitTimeSessionBest = 0f;
                }
            }
            currentSessionBestLap = workingData.SessionBestLapSectors[2];
        }
    }
}
