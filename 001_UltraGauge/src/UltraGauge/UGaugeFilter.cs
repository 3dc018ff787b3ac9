using System;
using DirectShowLib;

namespace UltraGauge
{
    /// <summary>
    /// Stand-in for the program's native interval filter: a pass-through filter that lets on only the
    /// frames inside the interval set through IUGaugeFilter, for graphs that cannot seek. It stands
    /// here rather than with the other stand-ins because it implements the program's IUGaugeFilter.
    /// </summary>
    public class UGaugeFilter : StandInFilter, IUGaugeFilter
    {
        private long start;
        private long stop = long.MaxValue;

        public UGaugeFilter()
            : base(typeof(UGaugeFilter).GUID)
        {
        }

        /// <summary>Start and stop in 100 ns units.</summary>
        public int SetInterval(long start, long stop)
        {
            this.start = start;
            this.stop = stop;
            return 0;
        }

        protected override void Receive(long time, IntPtr buffer, int length)
        {
            if (time >= start && time < stop)
            {
                Send(time, buffer, length);
            }
        }
    }
}
