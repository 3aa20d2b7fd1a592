namespace JALNENIX.Services.ImageProcessing
{
    /// <summary>
    /// The pixels of an image as 24-bit B, G, R bytes, Stride bytes per row.
    /// </summary>
    public class PixelBuffer
    {
        public PixelBuffer(int width, int height, int stride, byte[] data)
        {
            Width = width;
            Height = height;
            Stride = stride;
            Data = data;
        }

        public int Width { get; }
        public int Height { get; }
        public int Stride { get; }
        public byte[] Data { get; }
    }
}
