// Stand-in for the face-detection engine, which is not available here (no served package detects
// faces on both Arm and x86). It finds the head as the region that differs from the background
// colour sampled at the picture's two top corners: the crown is the first row that differs, the
// face box is the widest span above the neck or shoulders, and the chin is estimated from that
// width. It needs a plain, even background, as ID photos have.
using System;
using System.Drawing;

namespace FaceDetection
{
    /// <summary>
    /// Finds one face in a 24-bit BGR pixel buffer.
    /// </summary>
    public sealed class FaceDetector : IDisposable
    {
        /// <summary>
        /// Head height (crown to chin) as a multiple of the head's width.
        /// </summary>
        private const double HeadHeightRatio = 1.3;

        /// <summary>
        /// The face box in pixels: Y is the crown, Bottom the chin; null when no head stands out
        /// from an even background.
        /// </summary>
        public Rectangle? Detect(byte[] pixels, int width, int height, int stride)
        {
            // A grid of about 400 samples on the long side keeps large photos quick.
            var step = Math.Max(1, Math.Max(width, height) / 400);
            var gw = width / step;
            var gh = height / step;
            if (gw < 20 || gh < 20)
                return null;

            var patch = Math.Max(2, Math.Min(gw, gh) / 20);
            var left = Mean(pixels, stride, step, 0, 0, patch);
            var right = Mean(pixels, stride, step, gw - patch, 0, patch);
            if (Distance(left, right) > 60)
                return null;

            var background = new[] { (left[0] + right[0]) / 2, (left[1] + right[1]) / 2, (left[2] + right[2]) / 2 };
            var noise = Math.Max(Noise(pixels, stride, step, 0, 0, patch, background),
                Noise(pixels, stride, step, gw - patch, 0, patch, background));
            var threshold = Math.Max(35d, 3 * noise);

            int crown = -1, maxWidth = 0, faceLeft = 0, plateau = 0;
            for (var gy = 0; gy < gh; gy++)
            {
                int first = -1, last = -1, count = 0;
                for (var gx = 0; gx < gw; gx++)
                {
                    if (Distance(Sample(pixels, stride, step, gx, gy), background) <= threshold)
                        continue;
                    if (first < 0)
                        first = gx;
                    last = gx;
                    count++;
                }

                if (crown < 0)
                {
                    if (count < Math.Max(2, gw / 50))
                        continue;
                    crown = gy;
                }

                var span = count == 0 ? 0 : last - first + 1;
                // Once the width has stopped growing (the face), a narrower row is the neck and a
                // much wider one the shoulders.
                if (plateau > maxWidth / 5 && (span < maxWidth * 0.85 || span > maxWidth * 1.4))
                    break;
                plateau = span > maxWidth * 1.02 + 1 ? 0 : plateau + 1;
                if (span > maxWidth)
                {
                    maxWidth = span;
                    faceLeft = first;
                }
            }

            if (crown < 0 || maxWidth < gw / 20 || maxWidth > gw * 0.95)
                return null;

            var chin = Math.Min(gh - 1, crown + (int)(maxWidth * HeadHeightRatio));
            return new Rectangle(faceLeft * step, crown * step, maxWidth * step, (chin - crown) * step);
        }

        public void Dispose()
        {
        }

        private static int[] Sample(byte[] pixels, int stride, int step, int gx, int gy)
        {
            var i = gy * step * stride + gx * step * 3;
            return new int[] { pixels[i], pixels[i + 1], pixels[i + 2] };
        }

        private static int[] Mean(byte[] pixels, int stride, int step, int gx0, int gy0, int size)
        {
            var sum = new int[3];
            for (var gy = gy0; gy < gy0 + size; gy++)
                for (var gx = gx0; gx < gx0 + size; gx++)
                {
                    var c = Sample(pixels, stride, step, gx, gy);
                    for (var k = 0; k < 3; k++)
                        sum[k] += c[k];
                }

            var n = size * size;
            return new[] { sum[0] / n, sum[1] / n, sum[2] / n };
        }

        private static double Noise(byte[] pixels, int stride, int step, int gx0, int gy0, int size, int[] background)
        {
            var sum = 0d;
            for (var gy = gy0; gy < gy0 + size; gy++)
                for (var gx = gx0; gx < gx0 + size; gx++)
                    sum += Distance(Sample(pixels, stride, step, gx, gy), background);
            return sum / (size * size);
        }

        private static double Distance(int[] a, int[] b)
        {
            var d0 = a[0] - b[0];
            var d1 = a[1] - b[1];
            var d2 = a[2] - b[2];
            return Math.Sqrt(d0 * d0 + d1 * d1 + d2 * d2);
        }
    }
}
