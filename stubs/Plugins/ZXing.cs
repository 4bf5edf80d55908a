// Stand-in for ZXing's Unity binding (BarcodeReader over Color32 pixels); the decoding itself is ZXing.Net's.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric
    {
        public bool TryHarder
        {
            get { return Options.TryHarder; }
            set { Options.TryHarder = value; }
        }

        // Pixels as Unity gives them (RGBA, row by row).
        public Result Decode(Color32[] colors, int width, int height)
        {
            var bytes = new byte[colors.Length * 4];
            for (int i = 0, j = 0; i < colors.Length; i++)
            {
                bytes[j++] = colors[i].r;
                bytes[j++] = colors[i].g;
                bytes[j++] = colors[i].b;
                bytes[j++] = colors[i].a;
            }
            return Decode(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
