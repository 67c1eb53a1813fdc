/*
 * Counts finished work items and turns them into a whole-number percentage for a callback.
 * AddNumberFinished updates Current under a private lock and invokes the callback inside that
 * lock, only when the percentage has changed.
 */
using System;

namespace CommonLibStandard
{
    public class Progress
    {
        private object lockObject { get; set; } = new object();
        public int Total { get; set; }

        public int Current { get; set; }

        public Action<int> Callback { get; set; }

        private int previous_percentage_complete { get; set; }

        public void AddNumberFinished(int numberFinished)
        {
            lock (lockObject)
            {
                Current += numberFinished;

                if (Callback != null && Total > 0)
                {
                    // Integer division truncates, so 37 of 200 gives 18. Reaching or passing Total
                    // is reported as 0, which resets the callback's view once the work completes.
                    var percentageComplete = Current * 100 / Total;

                    if (percentageComplete >= 100)
                    {
                        percentageComplete = 0;
                    }

                    if (percentageComplete != previous_percentage_complete)
                    {
                        Callback.Invoke(percentageComplete);
                        previous_percentage_complete = percentageComplete;
                    }
                }
            }
        }
    }
}
