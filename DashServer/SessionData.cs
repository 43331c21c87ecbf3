/*
 * Entry point for each update. It resets all per-session state when the session type changes or
 * the lap count goes backwards, tracks pit exits to flag an out lap, and then runs the calculators
 * in a fixed order. Fuel reads the out-lap flag set here, and the intervals step empties the
 * driver list, so later steps must not need it.
 */
namespace DashServer
{
    public static class SessionData
    {
        public static bool bWasReset = false,
             bOutLap = false,
             bYellowDuringLap = false;

        private static int outLapNumber = 0, CurrSession = -9999, HighestLapThisSession = 0;
        private static bool _wasInPits = false;

        public static void Reset(ref Shared.WorkingData workingData)
        {
            // A second Reset before the next ProcessData does nothing; ProcessData clears this
            // flag after its own check.
            if (bWasReset)
                return;
            _wasInPits = false;
            bOutLap = false;
            bYellowDuringLap = false;
            Shared.InitWorkingData.Init(ref workingData);

            Fuel.Reset();
            LiveDelta.Reset();
            Splits.Reset();
            

            bWasReset = true;
        }

        public static void ProcessData(ref Shared.UpdateData updateData, ref Shared.WorkingData workingData)
        {
            // E.g. CompletedLaps dropping from 12 to 0 on a restart triggers a reset.
            if (updateData.SessionType != CurrSession || HighestLapThisSession > updateData.CompletedLaps)
            {
                CurrSession = updateData.SessionType;
                HighestLapThisSession = updateData.CompletedLaps;
                Reset(ref workingData);
            }
            bWasReset = false;
            HighestLapThisSession = updateData.CompletedLaps;
            if (workingData.InPitLane == 1 && !_wasInPits)
            {
                _wasInPits = true;
            }
            // The out lap starts on leaving the pit lane and ends once CompletedLaps moves on from
            // that lap.
            if (_wasInPits && workingData.InPitLane == 0)
            {
                bOutLap = true;
                outLapNumber = updateData.CompletedLaps;
                _wasInPits = false;
            }
            if (bOutLap && updateData.CompletedLaps != outLapNumber)
                bOutLap = false;

            updateData.OutLap = bOutLap;

            Fuel.CalculateFuel(ref updateData, ref workingData);

            DriverIntervals.CalculateIntervals(ref updateData, ref workingData);

            LiveDelta.CalculateLiveDelta(ref updateData, ref workingData);

            Splits.CalculateSplits(ref updateData, ref workingData);

            Map.CalculateMapShape(ref updateData, ref workingData);
        }
    }
}
