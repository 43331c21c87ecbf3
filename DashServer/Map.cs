/*
 * Records the player's world coordinates at each whole metre of one clean lap and appends them to
 * map.txt as x;y;z lines. A sample on an out lap, in the pit lane or on an invalid lap discards
 * the partial lap, and the lap is written when CompletedLaps changes. After one write attempt,
 * whether it succeeds or fails, bMapSaved makes every later call return at once, and nothing in
 * this class clears it.
 */
using System;
using System.IO;

using Shared;

namespace DashServer
{
    class Map
    {
        private struct Position
        {
            public float x, y, z;
        };

        private static bool bHasCleared = false;
        private static int lapBeingStored = -1;
        private static bool bMapSaved = false;
        /// <summary>
        /// One position per metre, from 0 to the truncated track length; metres never visited stay
        /// 0,0,0.
        /// </summary>
        private static Position[] CurrentPositions;

        public static void CalculateMapShape(ref UpdateData updateData, ref WorkingData workingData)
        {
            if(bMapSaved)
            {
                return;
            }
            if (CurrentPositions == null || CurrentPositions.Length != (int)workingData.TrackLength+1)
            {
                CurrentPositions = new Position[(int)workingData.TrackLength + 1];
                System.Array.Clear(CurrentPositions, 0, CurrentPositions.Length);
            }

            if (SessionData.bOutLap || workingData.InPitLane == 1 || !workingData.LapValid)
            {
                if (!bHasCleared)
                {
                    System.Array.Clear(CurrentPositions, 0, CurrentPositions.Length);
                    bHasCleared = true;
                }
                // -1 makes the next clean sample start a new lap to record.
                lapBeingStored = -1;
                return;
            }
            bHasCleared = false;

            // The first clean sample fixes the lap, and a later change in CompletedLaps means that
            // lap is complete.
            if (lapBeingStored == -1)
            {
                lapBeingStored = updateData.CompletedLaps;
            }else if(lapBeingStored != updateData.CompletedLaps)
            {
                try
                {
                    // Appends to map.txt in the current directory, one line per metre in index
                    // order.
                    using (StreamWriter w = File.AppendText("map.txt"))
                    {
                        for (int x = 0; x < CurrentPositions.Length; x++)
                        {
                            w.WriteLine(CurrentPositions[x].x+";"+CurrentPositions[x].y+";"+CurrentPositions[x].z);
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    DashServerProgram.Output("Attempt to save the lap map resulted in the following exception:"+Environment.NewLine+e.Message, false);
                }
                // Set even after a failed write, so the map is tried only once.
                bMapSaved = true;
                return;
            }

            // if the first hit this lap is at lap = 1, don't bother X.X
            if(Global.RunningGame == GameType.rF2 && workingData.DistanceIntoLap > 0.9 && updateData.LapTimeCurrentF < 0.01)
            {
                return;
            }

            float distanceIn = 0;
            if (workingData.DistanceIntoLapMeters != 0)
                distanceIn = workingData.DistanceIntoLapMeters;
            else
                distanceIn = workingData.DistanceIntoLap * workingData.TrackLength;

            // Nearest metre; a distance past the array's end is ignored.
            int roundedUpDistance = (int) Math.Round(distanceIn);

            if (roundedUpDistance >= CurrentPositions.Length)
            {
                return;
            }

            Position pos = new Position();
            pos.x = workingData.PlayerCoordinates[0];
            pos.y = workingData.PlayerCoordinates[1];
            pos.z = workingData.PlayerCoordinates[2];

            if (roundedUpDistance >= 0)
            {
                CurrentPositions [roundedUpDistance] = pos;
            }
        }
    }
}
