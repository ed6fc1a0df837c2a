// Stand-in for the device maker's Dormelia.Utils filters. The filtering itself is done by NWaves.
using System.Linq;
using NWaves.Filters.Base64;

namespace Dormelia.Utils
{
    /// <summary>
    /// FIR filter, in double precision, that takes one sample and returns the filtered one.
    /// </summary>
    public class FIRFilter
    {
        private FirFilter64 filter;

        public FIRFilter(double[] coefficients)
        {
            filter = new FirFilter64(coefficients);
        }

        public double Filter(double value)
        {
            return filter.Process(value);
        }
    }

    /// <summary>
    /// Moving average of the last length values: a FIR filter with length taps of 1/length.
    /// </summary>
    public class MovingAverageFilter : FIRFilter
    {
        public MovingAverageFilter(int length)
            : base(Enumerable.Repeat(1.0 / length, length).ToArray())
        {
        }
    }
}
