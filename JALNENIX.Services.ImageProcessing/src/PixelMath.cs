using System;
using System.Collections.Generic;

namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// The colour steps of the photo stages, in place on a pixel buffer. Levels are ints with 0
    /// neutral: colour levels -100 to 100, the background level 0 (unchanged) to 100 (white).
    /// </summary>
    public static class PixelMath
    {
        /// <summary>
        /// Lightness the automatic background level lifts the background to.
        /// </summary>
        private const int BackgroundTarget = 245;

        /// <summary>
        /// Tonal adjustment: stretches each channel so its darkest and lightest 0.5 % become 0
        /// and 255, which also removes a colour cast.
        /// </summary>
        public static void TonalAdjustment(PixelBuffer p)
        {
            var luts = new byte[3][];
            for (var c = 0; c < 3; c++)
            {
                var histogram = new long[256];
                ForEachPixel(p, i => histogram[p.Data[i + c]]++);
                luts[c] = Stretch(Percentile(histogram, 0.005), Percentile(histogram, 0.995), 1d);
            }

            Apply(p, luts[0], luts[1], luts[2]);
        }

        /// <summary>
        /// Automatic brightness and contrast: one curve for all channels that stretches the
        /// lightness between its 1 % and 99 % points and moves the middle of the picture (where
        /// the face is) towards mid grey.
        /// </summary>
        public static void AutoBrightnessContrast(PixelBuffer p)
        {
            var histogram = new long[256];
            ForEachPixel(p, i => histogram[Lightness(p.Data, i)]++);
            int low = Percentile(histogram, 0.01), high = Percentile(histogram, 0.99);
            if (high - low < 10)
                return;

            double sum = 0, count = 0;
            for (var y = p.Height / 4; y < p.Height * 3 / 4; y++)
                for (var x = p.Width / 4; x < p.Width * 3 / 4; x++)
                {
                    sum += Math.Clamp((Lightness(p.Data, y * p.Stride + x * 3) - low) / (double)(high - low), 0.01, 0.99);
                    count++;
                }

            var gamma = count == 0 ? 1d : Math.Clamp(Math.Log(0.5) / Math.Log(sum / count), 0.8, 1.25);
            var lut = Stretch(low, high, gamma);
            Apply(p, lut, lut, lut);
        }

        /// <summary>
        /// The automatic background level: how far the background's lightness, the median of the
        /// outer twentieth of the picture, must be lifted to reach the target.
        /// </summary>
        public static int BackgroundLevel(PixelBuffer p)
        {
            var histogram = new long[256];
            ForEachBorderPixel(p, i => histogram[Lightness(p.Data, i)]++);
            var background = Percentile(histogram, 0.5);
            if (background >= BackgroundTarget)
                return 0;
            return (int)Math.Round(100d * (BackgroundTarget - background) / (255 - background));
        }

        /// <summary>
        /// Lifts the background towards white by <paramref name="level"/> percent. The background
        /// is the region reached from the picture's edges through pixels near the edges' median
        /// colour; the lift fades out towards the subject.
        /// </summary>
        public static void Background(PixelBuffer p, int level)
        {
            if (level <= 0)
                return;

            var histograms = new long[3][];
            for (var c = 0; c < 3; c++)
                histograms[c] = new long[256];
            ForEachBorderPixel(p, i =>
            {
                for (var c = 0; c < 3; c++)
                    histograms[c][p.Data[i + c]]++;
            });
            var background = new[] { Percentile(histograms[0], 0.5), Percentile(histograms[1], 0.5), Percentile(histograms[2], 0.5) };

            double spread = 0, count = 0;
            ForEachBorderPixel(p, i =>
            {
                spread += Distance(p.Data, i, background);
                count++;
            });
            var tolerance = Math.Clamp(3 * spread / count, 30d, 90d);

            // Flood fill from every edge pixel close to the background colour.
            var visited = new bool[p.Width * p.Height];
            var queue = new Queue<int>();
            for (var x = 0; x < p.Width; x++)
            {
                queue.Enqueue(x);
                queue.Enqueue((p.Height - 1) * p.Width + x);
            }

            for (var y = 0; y < p.Height; y++)
            {
                queue.Enqueue(y * p.Width);
                queue.Enqueue(y * p.Width + p.Width - 1);
            }

            var strength = Math.Min(level, 100) / 100d;
            while (queue.Count > 0)
            {
                var n = queue.Dequeue();
                if (visited[n])
                    continue;
                visited[n] = true;

                int x = n % p.Width, y = n / p.Width, i = y * p.Stride + x * 3;
                var distance = Distance(p.Data, i, background);
                if (distance >= tolerance)
                    continue;

                var weight = strength * (1 - distance * distance / (tolerance * tolerance));
                for (var c = 0; c < 3; c++)
                    p.Data[i + c] = (byte)Math.Round(p.Data[i + c] + (255 - p.Data[i + c]) * weight);

                if (x > 0) queue.Enqueue(n - 1);
                if (x < p.Width - 1) queue.Enqueue(n + 1);
                if (y > 0) queue.Enqueue(n - p.Width);
                if (y < p.Height - 1) queue.Enqueue(n + p.Width);
            }
        }

        /// <summary>
        /// The user's colour levels: brightness and red, green, blue add one step per level,
        /// contrast scales around mid grey by (100 + contrast) %; then grey when
        /// <paramref name="blackAndWhite"/>.
        /// </summary>
        public static void AdjustColors(PixelBuffer p, int brightness, int contrast, int red, int green, int blue, bool blackAndWhite)
        {
            var factor = Math.Max(0, 100 + contrast) / 100d;
            byte[] Lut(int offset)
            {
                var lut = new byte[256];
                for (var v = 0; v < 256; v++)
                    lut[v] = ToByte((v + brightness + offset - 128) * factor + 128);
                return lut;
            }

            Apply(p, Lut(blue), Lut(green), Lut(red));
            if (blackAndWhite)
                Grayscale(p);
        }

        public static void Grayscale(PixelBuffer p)
        {
            ForEachPixel(p, i => p.Data[i] = p.Data[i + 1] = p.Data[i + 2] = Lightness(p.Data, i));
        }

        private static byte Lightness(byte[] data, int i)
        {
            return (byte)((data[i] * 114 + data[i + 1] * 587 + data[i + 2] * 299 + 500) / 1000);
        }

        private static double Distance(byte[] data, int i, int[] colour)
        {
            double b = data[i] - colour[0], g = data[i + 1] - colour[1], r = data[i + 2] - colour[2];
            return Math.Sqrt(b * b + g * g + r * r);
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Clamp(Math.Round(value), 0, 255);
        }

        /// <summary>
        /// The curve mapping low to 0 and high to 255 with the given gamma; the identity when the
        /// range is too narrow to stretch.
        /// </summary>
        private static byte[] Stretch(int low, int high, double gamma)
        {
            var lut = new byte[256];
            for (var v = 0; v < 256; v++)
                lut[v] = high - low < 10
                    ? (byte)v
                    : ToByte(255 * Math.Pow(Math.Clamp((v - low) / (double)(high - low), 0, 1), gamma));
            return lut;
        }

        private static int Percentile(long[] histogram, double fraction)
        {
            long total = 0;
            foreach (var n in histogram)
                total += n;

            long seen = 0;
            for (var v = 0; v < 256; v++)
            {
                seen += histogram[v];
                if (seen > total * fraction)
                    return v;
            }

            return 255;
        }

        private static void Apply(PixelBuffer p, byte[] blue, byte[] green, byte[] red)
        {
            ForEachPixel(p, i =>
            {
                p.Data[i] = blue[p.Data[i]];
                p.Data[i + 1] = green[p.Data[i + 1]];
                p.Data[i + 2] = red[p.Data[i + 2]];
            });
        }

        private static void ForEachPixel(PixelBuffer p, Action<int> action)
        {
            for (var y = 0; y < p.Height; y++)
                for (var x = 0; x < p.Width; x++)
                    action(y * p.Stride + x * 3);
        }

        /// <summary>
        /// The pixels of the outer twentieth on each side.
        /// </summary>
        private static void ForEachBorderPixel(PixelBuffer p, Action<int> action)
        {
            int bx = Math.Max(1, p.Width / 20), by = Math.Max(1, p.Height / 20);
            for (var y = 0; y < p.Height; y++)
                for (var x = 0; x < p.Width; x++)
                    if (x < bx || x >= p.Width - bx || y < by || y >= p.Height - by)
                        action(y * p.Stride + x * 3);
        }
    }
}
