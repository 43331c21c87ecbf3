/*
 * Static unit conversions for speed and rotation; each float input is widened to double before the
 * multiply.
 */
using System;

namespace Shared
{
    public static class Conversions
    {
        public static double MpsToKph(float metersPerSecond)
        {
            return metersPerSecond * 3.6;
        }

        public static double MpsToMph(float metersPerSecond)
        {
            return metersPerSecond * 2.23693629;
        }

        public static Int32 RadiansToRpm(float radiansPerSecond)
        {
            // 60/(2π) turns rad/s into rev/min, so 100 rad/s gives 954.93, which rounds to 955.
            return (Int32)Math.Round(radiansPerSecond * 9.54929659643);
        }
    }
}
