/*
 * Holds an amount of fuel burnt and the time taken to burn it.
 */
namespace DashServer
{
    public class FuelUsage
    {
        public float fuelBurnt;
        public float timeTaken;
    }
}
