/*
 * Estimates fuel use from the drop in fuel since a baseline level, taken on the first sample after
 * Reset, after the pit lane or, in a race, after lap 0. Static fields carry the baseline, the
 * counted laps and their total time between calls. Reset only raises the flag, so the counters are
 * re-baselined on the next call outside the pit lane. Rates are published only once more than one
 * lap has been counted, and -1 means no estimate.
 */
namespace DashServer
{
    using Shared;

    public class Fuel
    {
        private const int SessionType_Race = (int)SessionType.Race;

        private static bool bInitValues = false;

        private static float StartingFuel = 0f,
            LapsCounted = 0f,
            fuelLevelStartOfLap = 0f,
            totalTimeCounted = 0f;

        private static int lastLapCounted = -1;

        public static void Reset()
        {
            bInitValues = true;
        }
        public static void CalculateFuel(ref UpdateData updateData, ref WorkingData workingData)
        {

            // Pit lane or race lap 0: ask for a fresh baseline and publish no estimate.
            if (workingData.InPitLane == 1 || (updateData.SessionType == SessionType_Race && updateData.CompletedLaps == 0))
            {
                bInitValues = true;

                updateData.LitresPerLap = -1f;
                updateData.TimePerLitre = -1f;
                updateData.LitresLastLap = -1f;

                return;
            }

            if (bInitValues)
            {
                bInitValues = false;
                LapsCounted = 0f;
                lastLapCounted = -1;
                StartingFuel = 0f;
                totalTimeCounted = 0f;

                StartingFuel = updateData.Fuel;
                updateData.LitresLastLap = -1f;
                fuelLevelStartOfLap = StartingFuel;
            }

            bool bNewLap = false;

            // A lap counts once, on the first sample in sector 0 with a new CompletedLaps, outside
            // the pits and not on an out lap; races skip the lap that brings CompletedLaps to 1.
            if (updateData.CurrentSector == 0 && updateData.CompletedLaps != lastLapCounted && workingData.InPitLane == 0 && !SessionData.bOutLap)
            {
                if ( updateData.SessionType == SessionType_Race  && updateData.CompletedLaps > 1)
                {
                    bNewLap = true;
                }
                if (updateData.SessionType != SessionType_Race && updateData.CompletedLaps > 0)
                {
                    bNewLap = true;
                }
            }

            if (bNewLap)
            {
                totalTimeCounted = totalTimeCounted + updateData.lapTimePrevious;
                lastLapCounted = updateData.CompletedLaps;

                updateData.LitresLastLap = fuelLevelStartOfLap - updateData.Fuel;
                fuelLevelStartOfLap = updateData.Fuel;

                ++LapsCounted;
            }

            
                float Usage = StartingFuel - updateData.Fuel;

                // No fuel burnt yet: return and leave the previous outputs as they are.
                if (Usage == 0)
                {
                    return;
                }

                // Fractional laps, e.g. 6 litres used over 2 counted laps and 0.5 into the third
                // gives 6 / 2.5 = 2.4 litres per lap.
                float LapsCompleted = workingData.DistanceIntoLap + LapsCounted;

                float LitresPerLap = Usage / LapsCompleted;

                float TimePerLitre = (updateData.LapTimeCurrentF + totalTimeCounted) / Usage;

                if (LapsCounted > 1)
                {
                    updateData.LitresPerLap = LitresPerLap;
                    updateData.TimePerLitre = TimePerLitre;
                }
                else
                {
                    updateData.LitresPerLap = -1f;
                    updateData.TimePerLitre = -1f;
                }
        }
    }
}
