// Stand-in for BitMiracle.Jpeg.Program: decodes a JPEG through BitMiracle.LibJpeg.NET into RGBA32 bytes,
// rows from the bottom up as Texture2D.LoadRawTextureData takes them.
using System.IO;
using BitMiracle.LibJpeg.Classic;

namespace BitMiracle.Jpeg
{
    public static class Program
    {
        public static byte[] Decompress(byte[] jpeg, out int width, out int height)
        {
            var decompressor = new jpeg_decompress_struct();
            decompressor.jpeg_stdio_src(new MemoryStream(jpeg));
            decompressor.jpeg_read_header(true);
            decompressor.Out_color_space = J_COLOR_SPACE.JCS_RGB;
            decompressor.jpeg_start_decompress();
            width = decompressor.Output_width;
            height = decompressor.Output_height;
            int components = decompressor.Output_components;

            var result = new byte[width * height * 4];
            var row = new byte[1][] { new byte[width * components] };
            while (decompressor.Output_scanline < height)
            {
                int y = height - 1 - decompressor.Output_scanline;
                decompressor.jpeg_read_scanlines(row, 1);
                for (int x = 0; x < width; x++)
                {
                    int target = (y * width + x) * 4;
                    for (int c = 0; c < 3; c++) result[target + c] = row[0][x * components + (components == 1 ? 0 : c)];
                    result[target + 3] = 255;
                }
            }
            decompressor.jpeg_finish_decompress();
            return result;
        }
    }
}
