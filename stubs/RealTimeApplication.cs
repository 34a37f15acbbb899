// Stand-in for the host's real-time application ranges (torneTec.HostCoreServer.RealTimeApplication):
// a minimum and maximum, each included or not.
using System;

namespace torneTec.HostCoreServer.RealTimeApplication
{
    public interface IMinMaxRange : IRange
    {
        object MinValue { get; }
        object MaxValue { get; }
    }

    public class MinMaxRange<T> : IMinMaxRange where T : IComparable
    {
        public MinMaxRange(T minValue, T maxValue, bool minValueIncluded, bool maxValueIncluded)
        {
            MinValue = minValue;
            MaxValue = maxValue;
            MinValueIncluded = minValueIncluded;
            MaxValueIncluded = maxValueIncluded;
        }

        public T MinValue { get; private set; }
        public T MaxValue { get; private set; }
        public bool MinValueIncluded { get; private set; }
        public bool MaxValueIncluded { get; private set; }

        object IMinMaxRange.MinValue
        {
            get { return MinValue; }
        }

        object IMinMaxRange.MaxValue
        {
            get { return MaxValue; }
        }

        public bool Contains(object value)
        {
            if (!(value is T))
            {
                return false;
            }
            int min = ((T)value).CompareTo(MinValue);
            int max = ((T)value).CompareTo(MaxValue);
            return (MinValueIncluded ? min >= 0 : min > 0) && (MaxValueIncluded ? max <= 0 : max < 0);
        }

        public override string ToString()
        {
            return string.Format("{0}{1} .. {2}{3}", MinValueIncluded ? "[" : "(", MinValue, MaxValue, MaxValueIncluded ? "]" : ")");
        }
    }
}
