/*
 * Sleeps a second, then runs the check, until it returns true or the span runs out; e.g. 2.5
 * seconds allows three tries, and zero allows none.
 */
using System;

using System.Threading;

namespace DashServer
{
    class HelperFunctions
    {
        public static bool RetryUntilSuccessOrTimeout(Func<bool> task, TimeSpan timeSpan)
        {
            bool okay = false;
            for (int time = 0; !okay && time < timeSpan.TotalMilliseconds; time += 1000)
            {
                Thread.Sleep(1000);
                okay = task.Invoke();
            }
            return okay;
        }
    }
}
