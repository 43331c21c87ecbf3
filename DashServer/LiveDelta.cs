/*
 * Works out a live delta against a reference lap by storing, for each whole metre of track, the
 * lap time at which the player passed it. Samples fill the current lap's array, with linear infill
 * over skipped metres. On each lap change a fresh array is started, and the finished one becomes
 * the reference if that lap's time equals the best lap time. The delta is the current time minus
 * the reference time at the same metre. The state is static and the calculation is skipped for
 * PCARS and rF1; Reset must run first because only Reset creates the per-lap dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared;

namespace DashServer
{
    class LiveDelta
    {
        private static float lastTimeIn = -1f;
        /// <summary>
        /// Index is the metre into the lap, from 0 up to the truncated track length, inclusive.
        /// </summary>
        private static float[] CurrentTimes;
        private static float[] BestTimes;
        private static int lastMeterRecorded = 0;
        private static float delta = 0f;
        private static int lapBeingStored = -1;
        /// <summary>
        /// Maps a lap number to the highest metre recorded on that lap, which shows where that
        /// lap's samples stopped.
        /// </summary>
        private static Dictionary<int, int> LastMeterRecordedOnLap;

        private static bool bHasCleared = false;

        public static void Reset()
        {
            lastTimeIn = -1f;
            lastMeterRecorded = 0;
            delta = 0f;
            lapBeingStored = -1;
            bHasCleared = false;
            if (CurrentTimes != null)
            {
                System.Array.Clear(CurrentTimes, 0, CurrentTimes.Length);
                CurrentTimes = null;
            }

            if(BestTimes != null)
            {
                System.Array.Clear(BestTimes, 0, BestTimes.Length);
                BestTimes = null;
            }
            LastMeterRecordedOnLap = new Dictionary<int, int>();
        }

        public static void CalculateLiveDelta(ref UpdateData updateData, ref WorkingData workingData)
        {
            if(Global.RunningGame == Shared.GameType.PCARS || Global.RunningGame == Shared.GameType.rF1)
                return;

            // E.g. a track length of 3500.7 gives 3501 slots, 0 to 3500; a changed length discards
            // the lap in progress.
            if (CurrentTimes == null || CurrentTimes.Length != (int)workingData.TrackLength+1)
            {
                CurrentTimes = new float[(int)workingData.TrackLength+1];
                System.Array.Clear(CurrentTimes, 0, CurrentTimes.Length);
                updateData.Delta = 0f;
            }

            // Cleared only once per stretch in the pits or on an invalid lap; a valid sample
            // lowers the flag again.
            if (workingData.InPitLane == 1 || !workingData.LapValid)
            {
                updateData.Delta = 0f;
                if (!bHasCleared)
                {
                    System.Array.Clear(CurrentTimes, 0, CurrentTimes.Length);
                    bHasCleared = true;
                }
                return;
            }
            bHasCleared = false;

            float currTimeIn = updateData.LapTimeCurrentF;
            float distanceIn = 0f;
            if (workingData.DistanceIntoLapMeters != 0)
                distanceIn = workingData.DistanceIntoLapMeters;
            else
                distanceIn = workingData.DistanceIntoLap * workingData.TrackLength;

            // A repeated time means no new sample, so nothing is stored twice.
            if (currTimeIn == lastTimeIn || currTimeIn <= 0f)
                return;

            lastTimeIn = currTimeIn;

            if (lapBeingStored != updateData.CompletedLaps)
            {
                lapBeingStored = updateData.CompletedLaps;
                // if the last lap was the best, then take it
                if (updateData.lapTimePrevious > 0f && updateData.lapTimeBest > 0f && updateData.lapTimePrevious == updateData.lapTimeBest && LastMeterRecordedOnLap.ContainsKey(updateData.CompletedLaps - 1))
                {
                    // grab value from last recorded "position" in sectors
                    int index = CurrentTimes.Length - 1;
                    // Closing the best lap: its time goes in the last slot, and the metres between
                    // the last recorded sample and the end are filled backwards in equal steps;
                    // e.g. a last sample at 3490 of 3500 fills 3490 to 3499, each one eleventh of
                    // the difference to metre 3489.
                    CurrentTimes[index] = updateData.lapTimeBest;

                    if (LastMeterRecordedOnLap[updateData.CompletedLaps - 1] != index)
                    {
                        // interpolate the time of the lap
                        int distance = index - LastMeterRecordedOnLap[updateData.CompletedLaps - 1] + 1;
                        float gap = (CurrentTimes[index] - CurrentTimes[index - distance]) / distance;

                        // now we need to infill from the position the lap ended to where it was recorded as ending
                        for (int i = index - 1; i != index - distance; i--)
                        {
                            CurrentTimes[i] = CurrentTimes[i + 1] - gap;
                        }
                    }

                    if (workingData.LapValid)
                    {
                        // BestTimes keeps this array; the new array made next means later samples
                        // never write into it.
                        BestTimes = CurrentTimes;
                    }
                }
                CurrentTimes = new float[CurrentTimes.Length];
                System.Array.Clear(CurrentTimes, 0, CurrentTimes.Length);
            }

            // if the first hit this lap is at lap = 1, don't bother X.X
            if(Global.RunningGame == GameType.rF2 && workingData.DistanceIntoLap > 0.9 && currTimeIn < 0.01)
            {
                return;
            }

            // Nearest metre; Math.Round sends .5 to the even neighbour, so 12.5 gives 12.
            int roundedUpDistance = (int) Math.Round(distanceIn);

            if (roundedUpDistance >= CurrentTimes.Length)
            {
                return;
            }

            bool addedToBucket = false;

            if (BestTimes != null && roundedUpDistance >= 0)
            {
                // Positive means slower than the reference at this metre. Without a reference the
                // last delta, 0 after Reset, is reported.
                delta = currTimeIn - BestTimes[roundedUpDistance];
            }
            
            if (roundedUpDistance >= 0)
            {
                CurrentTimes[roundedUpDistance] = currTimeIn;
                addedToBucket = true;
            }
            updateData.Delta = delta;
            // infill the previous array - iracing has dist not always correct
            bool infill = false;

            if (addedToBucket && lastMeterRecorded != roundedUpDistance - 1)
            {
                infill = true;
            }

            // Metre 1 still empty means this is the first sample of the lap, so infill runs from
            // metre 0; e.g. a first sample at metre 40 with time 2.0 fills metres 1 to 39 in steps
            // of 0.05.
            if (roundedUpDistance > 0 && CurrentTimes[1] == 0.0f)
            {
                // jumping from 0m to roundedUpDistance CALL IT FIRST LAP
                infill = true;
                lastMeterRecorded = 0;
            }
            if (infill)
            {
                float lastTime = CurrentTimes[roundedUpDistance] - CurrentTimes[lastMeterRecorded];

                int distance = roundedUpDistance - lastMeterRecorded;
                float gap = lastTime / distance;

                for (int i = lastMeterRecorded + 1; i < roundedUpDistance; ++i)
                {
                    CurrentTimes[i] = CurrentTimes[i - 1] + gap;
                }

            }

            if (addedToBucket)
                lastMeterRecorded = roundedUpDistance;

            // grab the last recorded time for this lap
            if (!LastMeterRecordedOnLap.ContainsKey(updateData.CompletedLaps) || lastMeterRecorded > LastMeterRecordedOnLap[updateData.CompletedLaps])
            {
                LastMeterRecordedOnLap[updateData.CompletedLaps] = lastMeterRecorded;
            }
        }
    }
}
