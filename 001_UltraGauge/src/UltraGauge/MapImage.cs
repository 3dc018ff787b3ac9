using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace UltraGauge
{
    /// <summary>
    /// A transparent bitmap of a logger's GPS track, scaled to fit with equal metres on both axes.
    /// The whole track is drawn with the first pen and the logger's lap to draw with the second.
    /// Pixel coordinates returned here count Y upwards from the bottom of the bitmap.
    /// </summary>
    public class MapImage : IDisposable
    {
        // Pixels kept free around the track so the pen and the markers are not cut off.
        private const float Margin = 16;

        private Bitmap mapBitmap;
        private double minX;
        private double minY;
        private double metresPerX;
        private double metresPerY;
        private double pixelsPerMetre;
        private float offsetX;
        private float offsetY;

        public MapImage(int width, int height, Pen trackPen, Pen lapPen, DataProfile dataProfile, int xColumnIndex, int yColumnIndex)
        {
            // Degrees of longitude and latitude differ in length, so both are turned into metres
            // before scaling; the longer side of the track then fills the bitmap and the other is
            // centred.
            dataProfile.GetLatitudeLongitudeScalar(out metresPerX, out metresPerY);
            minX = dataProfile.MinGpsX;
            minY = dataProfile.MinGpsY;
            double spanX = (dataProfile.MaxGpsX - minX) * metresPerX;
            double spanY = (dataProfile.MaxGpsY - minY) * metresPerY;
            pixelsPerMetre = Math.Min((width - 2 * Margin) / spanX, (height - 2 * Margin) / spanY);
            offsetX = (float)((width - spanX * pixelsPerMetre) / 2.0);
            offsetY = (float)((height - spanY * pixelsPerMetre) / 2.0);

            mapBitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(mapBitmap))
            {
                g.Clear(Color.Transparent);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                DrawTrack(g, trackPen, dataProfile, xColumnIndex, yColumnIndex, 0, dataProfile.RowCount);
                // LapToDraw 0 is the merged laps (no lap stands out); lap n is LapToDraw n.
                int lap = dataProfile.LapToDraw - 1;
                if (lap >= 0 && lap < dataProfile.LapCount)
                {
                    int firstRow = dataProfile.GetLapOffset(lap);
                    DrawTrack(g, lapPen, dataProfile, xColumnIndex, yColumnIndex, firstRow, firstRow + dataProfile.GetLapRowCount(lap));
                }
            }
        }

        public Bitmap MapBitmap
        {
            get { return mapBitmap; }
        }

        /// <summary>
        /// The bitmap position of a world (GPS) position, Y counted upwards from the bottom.
        /// </summary>
        public PointF TranslateWorldToPixelCoords(DataProfile dataProfile, double x, double y)
        {
            return new PointF((float)((x - minX) * metresPerX * pixelsPerMetre) + offsetX, (float)((y - minY) * metresPerY * pixelsPerMetre) + offsetY);
        }

        /// <summary>
        /// Pixels for a distance in metres, such as the start/finish threshold.
        /// </summary>
        public double WorldToPixelDistance(double distance)
        {
            return distance * pixelsPerMetre;
        }

        public PointF GetCurrentPosXY(DataProfile dataProfile)
        {
            return TranslateWorldToPixelCoords(dataProfile,
                dataProfile.GetCurrentDataValue(dataProfile.GpsXColumnIndex),
                dataProfile.GetCurrentDataValue(dataProfile.GpsYColumnIndex));
        }

        public void Dispose()
        {
            mapBitmap.Dispose();
        }

        /// <summary>
        /// Draws rows [firstRow, endRow) as lines; a row without a position breaks the line.
        /// </summary>
        private void DrawTrack(Graphics g, Pen pen, DataProfile dataProfile, int xColumnIndex, int yColumnIndex, int firstRow, int endRow)
        {
            List<PointF> points = new List<PointF>();
            for (int row = firstRow; row <= endRow; row++)
            {
                double x = row < endRow ? dataProfile.GetDataValueAtRowIndex(row, xColumnIndex) : double.NaN;
                double y = row < endRow ? dataProfile.GetDataValueAtRowIndex(row, yColumnIndex) : double.NaN;
                if (double.IsNaN(x) || double.IsNaN(y))
                {
                    if (points.Count > 1)
                        g.DrawLines(pen, points.ToArray());
                    points.Clear();
                    continue;
                }
                PointF p = TranslateWorldToPixelCoords(dataProfile, x, y);
                // Bitmap rows count downwards, the map's Y upwards.
                points.Add(new PointF(p.X, mapBitmap.Height - p.Y));
            }
        }
    }
}
