/*
 * Blocks the calling thread for at least the given number of milliseconds, sleeping step
 * milliseconds at a time and re-checking a stopwatch between sleeps.
 */
using System.Diagnostics;
using System.Threading;

namespace Nova.SampleFrameWork.Utilities
{
    public static class ThreadNewUtils
    {
        /// <summary>
        /// 延时 milliseconds 毫秒，每次睡眠 step 毫秒
        /// </summary>
        public static void Delay(int milliseconds, int step)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // May overshoot by up to one step: Delay(100, 30) sleeps four times, for about 120 ms,
            // and a milliseconds value of 0 or less returns at once.
            while (sw.ElapsedMilliseconds < milliseconds)
            {
                Thread.Sleep(step);
            }
        }
    }
}
