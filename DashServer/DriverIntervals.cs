/*
 * Fills updateData.Driver_Deltas with one gap per car, then empties the driver list it read from.
 * In a race each gap is the sum of gap-to-car-ahead values between that car and the player; in
 * other sessions it is the difference in best lap times. The list must be refilled before each
 * call, since an empty list makes the call return early and leaves the previous deltas in place.
 */
using Shared;
using System;

namespace DashServer
{
    class DriverIntervals
    {
        private const int SessionType_Race = (int)SessionType.Race;

        public static void CalculateIntervals(ref UpdateData updateData, ref WorkingData workingData)
        {
            if (workingData.DriverInfoList.Count == 0)
                return;

            // One slot per car; the player's own slot stays 0, and so does every slot when there
            // is at most one car.
            float[] Driver_Deltas = new float[updateData.NumberOfCars];

            if (updateData.NumberOfCars > 1)
            {
                if (updateData.SessionType == SessionType_Race)
                {
                    // Position is 1-based, so this is the player's list index; e.g. Position 3
                    // gives deltas[1] = DeltaFront of list[2], and deltas[0] = that plus
                    // DeltaFront of list[1].
                    int CurrentDrivers = updateData.Position - 1;

                    float dashDriverDelta = 0f;
                    for (int x = CurrentDrivers; x > 0; x--)
                    {
                        float t = workingData.DriverInfoList[x].DeltaFront + dashDriverDelta;
                        Driver_Deltas[x - 1] = t;
                        dashDriverDelta = t;
                    }

                    dashDriverDelta = 0f;
                    // Cars behind: deltas[x] sums DeltaFront from the car right behind the player
                    // down to car x.
                    for (int x = updateData.Position; x < updateData.NumberOfCars; x++)
                    {
                        float t = workingData.DriverInfoList[x].DeltaFront + dashDriverDelta;
                        Driver_Deltas[x] = t;
                        dashDriverDelta = t;
                    }
                }
                else
                {
                    float PlayerBest = updateData.lapTimeBest;
                    for (int x = 0; x < updateData.NumberOfCars; x++)
                    {
                        float DriversBest = workingData.DriverInfoList[x].BestLap;
                        // Without a player best the driver's own best is shown; without either, 0.
                        if (PlayerBest > 0.0f && DriversBest > 0.0f)
                        {
                            Driver_Deltas[x] = Math.Abs(DriversBest - PlayerBest);
                        }
                        else if (DriversBest > 0.0f)
                        {
                            Driver_Deltas[x] = DriversBest;
                        }
                        else 
                        {
                            Driver_Deltas[x] = 0.0f;
                        }
                    }
                }
            }
            workingData.DriverInfoList.Clear(); // Clear Info after calculation
            updateData.Driver_Deltas_Size = Driver_Deltas.Length * sizeof(float);
            updateData.Driver_Deltas = Driver_Deltas;
        }
    }
}
