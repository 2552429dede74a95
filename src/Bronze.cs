using System;

namespace Kinsmen
{
    /// <summary>
    /// Paints an icon bronze. Each pixel's lightness, lifted a little, is mapped onto a
    /// gradient from dark through middle to light bronze.
    /// </summary>
    static class Bronze
    {
        const float Lift = 1.6f;

        static readonly float[] Dark = { 36, 25, 11 };
        static readonly float[] Middle = { 200, 140, 60 };
        static readonly float[] Light = { 250, 175, 75 };

        /// <summary>Four bytes per pixel, R, G, B and A, each 0 to 255; the alpha byte is left untouched.</summary>
        public static void Recolour(byte[] pixels)
        {
            for (var i = 0; i + 3 < pixels.Length; i += 4)
            {
                // Luminance weights add to 1, so a grey pixel keeps its value before the lift.
                // Grey 128 lifts to 204.8, giving t of about 0.80 and a red byte of 230.
                var lit = (0.299f * pixels[i] + 0.587f * pixels[i + 1] + 0.114f * pixels[i + 2]) * Lift;
                // Any pixel whose lifted lightness passes 255 comes out as full light bronze.
                var t = Math.Min(255f, lit) / 255f;
                for (var c = 0; c < 3; c++)
                    pixels[i + c] = (byte)Math.Round(t < 0.5f
                        ? Dark[c] + (Middle[c] - Dark[c]) * (t / 0.5f)
                        : Middle[c] + (Light[c] - Middle[c]) * ((t - 0.5f) / 0.5f));
            }
        }
    }
}
