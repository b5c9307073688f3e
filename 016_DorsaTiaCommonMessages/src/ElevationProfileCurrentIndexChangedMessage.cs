/*
 * Carries an elevation-profile index and rescales it onto a list of another length, in proportion
 * to MaxIndex.
 */
using System;

namespace DorsaTia.Common.Messages
{
    public class ElevationProfileCurrentIndexChangedMessage
    {
        public int MaxIndex { get; set; }
        public int Index { get; set; }

        public ElevationProfileCurrentIndexChangedMessage(int index)
        {
            Index = index;
            MaxIndex = 0;
        }

        public ElevationProfileCurrentIndexChangedMessage(int maxIndex, int index)
        {
            MaxIndex = maxIndex;
            Index = index;
        }

        public int GetRelativeIndex(int count)
        {
            // This check prevents division by zero, and the one-argument constructor's MaxIndex of
            // 0 always yields 0.
            if (MaxIndex <= 0 || Index <= 0)
            {
                return 0;
            }

            // MaxIndex 10, Index 5, count 200: 5 * 20 = 100; the cast truncates.
            return (int)(Index * ((double)count / (double)MaxIndex));
        }
    }
}
