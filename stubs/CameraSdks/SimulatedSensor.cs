// Stand-in part shared by the camera SDK stand-ins in this folder: one simulated line-scan sensor
// looking at a fixed scene. It is not any vendor's code.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace CameraSdks
{
    /// <summary>
    /// The light on each sensor pixel is fixed by its column and row; a frame is that light times
    /// the exposure and the gain, summed (or averaged) over binned pixels and clipped to the bit
    /// depth.
    /// </summary>
    public static class SimulatedSensor
    {
        /// <summary>
        /// Counts per microsecond of exposure at unit gain on sensor pixel (column, row).
        /// </summary>
        public static double Light(int column, int row)
        {
            return 0.05 + 0.001 * (row % 100) + 0.0002 * (column % 50);
        }

        /// <summary>
        /// One frame of 16-bit little-endian pixels, row after row; columns and rows are the sensor's first column and row of each
        /// output pixel, each output pixel covering binColumns x binRows sensor pixels.
        /// </summary>
        public static byte[] Frame(IList<int> columns, IList<int> rows, int binColumns, int binRows, bool average, double exposure, double gain, int bits)
        {
            var frame = new byte[columns.Count * rows.Count * 2];
            var max = (1 << bits) - 1;
            for (int r = 0; r < rows.Count; r++)
            {
                for (int c = 0; c < columns.Count; c++)
                {
                    double sum = 0;
                    for (int i = 0; i < binRows; i++)
                    {
                        for (int j = 0; j < binColumns; j++)
                        {
                            sum += Light(columns[c] + j, rows[r] + i);
                        }
                    }
                    var value = sum * exposure * gain / (average ? binRows * binColumns : 1);
                    var pixel = (ushort)Math.Min(max, Math.Round(value));
                    frame[2 * (r * columns.Count + c)] = (byte)pixel;
                    frame[2 * (r * columns.Count + c) + 1] = (byte)(pixel >> 8);
                }
            }
            return frame;
        }

        /// <summary>
        /// first, first + step, ... (count of them), reversed when flipped.
        /// </summary>
        public static List<int> Positions(int first, int count, int step, bool flip)
        {
            var list = new List<int>();
            for (int i = 0; i < count; i++)
            {
                list.Add(first + i * step);
            }
            if (flip)
            {
                list.Reverse();
            }
            return list;
        }
    }

    /// <summary>
    /// Paces frames at a frame rate: Wait returns when the next frame is due.
    /// </summary>
    public class FrameClock
    {
        private readonly Stopwatch watch = Stopwatch.StartNew();
        private double next;

        public void Restart()
        {
            watch.Restart();
            next = 0;
        }

        public void Wait(double fps)
        {
            next += 1000.0 / Math.Max(fps, 0.01);
            var wait = next - watch.Elapsed.TotalMilliseconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            }
            else
            {
                next = watch.Elapsed.TotalMilliseconds;
            }
        }
    }
}
