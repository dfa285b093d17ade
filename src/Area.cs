using System;
using System.Collections.Generic;
using System.Windows;

namespace WpfHairStudio
{
    /// <summary>
    /// One scalp area of a style on one view: its contours, and its outline.
    /// </summary>
    [Serializable]
    public class Area : List<Contour>
    {
        public string name;

        /// <summary>
        /// The area's outline; no sector is built while it is null.
        /// </summary>
        public Contour completeArea;

        /// <summary>
        /// An outline-only area with no contours.
        /// </summary>
        public Area(string name, Contour completeArea)
        {
            this.name = name;
            this.completeArea = completeArea;
        }

        /// <summary>
        /// Copies the contours, so the caller may clear its list afterwards.
        /// </summary>
        public Area(string name, List<Contour> contours) : base(contours)
        {
            this.name = name;
        }

        /// <summary>
        /// Grows every contour's hairs with the Generate panel's defaults: roots at resolution
        /// (1, 1), hairs of hairLength with sign -1.
        /// </summary>
        public void Create(double hairLength)
        {
            foreach (Contour contour in this)
            {
                contour.GenerateRootsOfHairCovering(new Vector(1, 1));
                contour.generateHairs(hairLength, -1);
            }
        }

        /// <summary>
        /// Writes this area, its contours and their hairs to filename.
        /// </summary>
        public void SaveCompleteToBinaryFormat(string filename)
        {
            ImageControl.WriteToBinaryFile<Area>(filename, this, false);
        }

        /// <summary>
        /// The contours' own hairs, at most count. With spreadOut, where there are more, each
        /// contour gives a share in proportion to its hairs, taken at even steps, and at least one
        /// while count allows; without it, the first count in order.
        /// </summary>
        public List<Hair> getSpreadOutHairs(int count, bool spreadOut)
        {
            List<Hair> taken = new List<Hair>();
            int total = 0;
            foreach (Contour contour in this)
                total += contour.hairs.Count;
            foreach (Contour contour in this)
            {
                int share = contour.hairs.Count;
                if (share == 0) continue;
                if (spreadOut && total > count)
                    share = Math.Max(1, (int)((long)share * count / total));
                share = Math.Min(share, count - taken.Count);
                if (share <= 0) break;
                double step = (double)contour.hairs.Count / share;
                for (int i = 0; i < share; i++)
                    taken.Add(contour.hairs[(int)(i * step)]);
            }
            return taken;
        }
    }
}
