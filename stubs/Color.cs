// Stand-in for the WPF colour (WPF is not on this machine).
using System;

namespace System.Windows.Media
{
    [Serializable]
    public struct Color
    {
        public byte A;
        public byte R;
        public byte G;
        public byte B;

        public static Color FromRgb(byte r, byte g, byte b)
        {
            return new Color { A = 255, R = r, G = g, B = b };
        }
    }
}
