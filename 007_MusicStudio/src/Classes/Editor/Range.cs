/*
 * A span between From and To that can also stand for a single point, since two ends closer than
 * 0.01 count as one point. Ranges sort by From and then by To, and Clone copies both ends.
 */
using System;
using System.Collections.Generic;

namespace MusicStudio.Classes.Editor
{
    public class Range : IComparable, ICloneable
    {
        public Range()
        {
            From = 0.0;
            To = 0.0;
        }
        public Range(double fPoint)
        {
            From = fPoint;
            To = fPoint;
        }
        public Range(double fFrom, double fTo)
        {
            From = fFrom;
            To = fTo;
        }
        public Range(IList<double> aValues)
        {
            // Missing values default to 0: an empty list gives 0 to 0, and a one-element list [3]
            // gives From 3, To 0.
            From = aValues.Count > 0 ? aValues[0] : 0.0;
            To = aValues.Count > 1 ? aValues[1] : 0.0;
        }
        public double From { get; set; }
        public double To { get; set; }
        
        public bool IsPoint
        {
            // Example: ends at 2.000 and 2.005 differ by 0.005, so the range is a point.
            get { return Math.Abs(From - To) < 0.01; }
        }
        /// <summary>
        /// A point is valid at zero or later; a real span needs To after From, so a reversed range
        /// is invalid.
        /// </summary>
        public bool IsValid()
        {
            if (IsPoint)
            {
                return From >= 0;
            }
            else
            {
                return (To - From > 0);
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            return new Range() { From = this.From, To = this.To };
        }

        #endregion

        public bool Contains(double fPosition)
        {
            // Both ends are inclusive.
            return From <= fPosition && To >= fPosition;
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            if (obj is Range)
            {
                Range range = (Range)obj;
                int iCompFrom = this.From.CompareTo(range.From);
                if (iCompFrom == 0)
                {
                    return this.To.CompareTo(range.To);
                }
                else
                {
                    return iCompFrom;
                }
            }
            else if (obj == null)
            {
                // Null sorts before any Range, while any object that is not a Range sorts after
                // it.
                return 1;
            }
            else
            {
                return -1;
            }
        }

        #endregion
    }
}
