// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: blank images that keep their size and the pixels set on them.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        private readonly TextureFormat format;
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
        }

        private Color[] Pixels => pixels ??= new Color[width * height];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = color;
        }

        public Color GetPixel(int x, int y)
        {
            if (width == 0 || height == 0) return new Color(0f, 0f, 0f, 0f);
            return Pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }

        public void Apply()
        {
        }

        /// <summary>
        /// The pixels are left as they were, whereas Unity copies them from the active
        /// RenderTexture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        // Rows bottom-up, channels as the format stores them.
        public byte[] GetRawTextureData()
        {
            int channels = format == TextureFormat.R8 ? 1 : format == TextureFormat.RGB24 ? 3 : 4;
            byte[] data = new byte[width * height * channels];
            for (int i = 0; i < width * height; i++)
            {
                Color32 c = Pixels[i];
                byte[] px = { c.r, c.g, c.b, c.a };
                Array.Copy(px, 0, data, i * channels, channels);
            }
            return data;
        }

        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (int y = height - 1; y >= 0; y--)
                {
                    z.WriteByte(0);
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = Pixels[y * width + x];
                        z.Write(new[] { c.r, c.g, c.b, c.a });
                    }
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // No JPEG encoder stands in: the image is given in PNG form.
        public byte[] EncodeToJPG() => EncodeToPNG();

        // Reads an 8-bit PNG (grey, grey+alpha, RGB or RGBA); other data is refused as Unity refuses what it cannot decode.
        public bool LoadImage(byte[] data)
        {
            // JPEG bytes fail this check and give false, though Unity's LoadImage decodes JPEG as
            // well as PNG.
            if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80) return false;
            int w = ReadBigEndian(data, 16), h = ReadBigEndian(data, 20), colorType = data[25];
            int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
            if (data[24] != 8 || channels == 0 || data[28] != 0) return false;
            MemoryStream idat = new MemoryStream();
            for (int i = 8; i + 8 <= data.Length; i += 12 + ReadBigEndian(data, i))
                if (data[i + 4] == 'I' && data[i + 5] == 'D' && data[i + 6] == 'A' && data[i + 7] == 'T') idat.Write(data, i + 8, ReadBigEndian(data, i));
            idat.Position = 0;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int stride = w * channels;
            if (bytes.Length < h * (stride + 1)) return false;
            byte[] prev = new byte[stride], row = new byte[stride];
            width = w;
            height = h;
            pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = bytes[y * (stride + 1)];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? row[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                    int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                    row[i] = (byte)(bytes[y * (stride + 1) + 1 + i] + predictor);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    byte r = row[o], g = channels >= 3 ? row[o + 1] : r, bl = channels >= 3 ? row[o + 2] : r;
                    byte al = channels == 4 ? row[o + 3] : channels == 2 ? row[o + 1] : (byte)255;
                    pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                }
                (prev, row) = (row, prev);
            }
            return true;
        }

        private static int ReadBigEndian(byte[] b, int offset) => b[offset] << 24 | b[offset + 1] << 16 | b[offset + 2] << 8 | b[offset + 3];

        private static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] buffer = new byte[12 + data.Length];
            WriteBigEndian(buffer, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++) buffer[4 + i] = (byte)type[i];
            Array.Copy(data, 0, buffer, 8, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc ^= buffer[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            WriteBigEndian(buffer, 8 + data.Length, ~crc);
            s.Write(buffer);
        }

        private static void WriteBigEndian(byte[] b, int offset, uint v)
        {
            b[offset] = (byte)(v >> 24);
            b[offset + 1] = (byte)(v >> 16);
            b[offset + 2] = (byte)(v >> 8);
            b[offset + 3] = (byte)v;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }
}
