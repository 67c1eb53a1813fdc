/*
 * Holds a callback, a total and a processed count. PercentComplete derives a truncated percentage
 * from them, and callers can lock on lockObject when updating the count.
 */
using System;

namespace CommonLibStandard
{
    public class ProgressTracker
    {
        public object lockObject { get; set; } = new object();
        public ProgressTracker(Action<int> callback, int total)
        {
            CallBack = callback;
            Total = total;
        }

        public Action<int> CallBack { get; set; }
        public int Total { get; set; }
        public int NumberProcessed { get; set; }
        public int PreviousPercentComplete { get; set; }

        public int PercentComplete
        {
            get
            {
                // Total must be nonzero or the integer division throws. For example, 5 of 8
                // processed gives 500 / 8 = 62.
                return NumberProcessed * 100 / Total;
            }
        }
    }
}
