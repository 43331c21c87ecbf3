/*
 * Per-driver record of two floats, kept in WorkingData.DriverInfoList.
 */
namespace Shared
{
    public class DriverInfo
    {
        public float BestLap;
        public float DeltaFront;
    }
}
