/*
 * Derives an avatar's colour from a user id and its text from the user's name; the id is scrambled
 * into a hue and converted to RGB at fixed saturation and lightness, so the same id always gets
 * the same colour.
 */
using System;

namespace Velvelio.App.ViewModels.Controls
{
    public class UserAvatarViewModel
    {
        private static readonly byte
                saturation = 60,
                lightness = 40;
        private static readonly int seed = 56;

        public System.Drawing.Color Color { get; }
        public string Initials { get; }

        public UserAvatarViewModel(long userId, string userName)
        {
            Color = GetColor(userId);
            Initials = GetInitials(userName, 3);
        }

        public static System.Drawing.Color GetColor(long userId)
        {
            // The uint cast keeps the low 32 bits as a non-negative number, so the hue is 0 to
            // 358.
            var hslColor = HslToRgb(
                (int)((uint)HashInt(userId) % 359),
                saturation,
                lightness);
            return System.Drawing.Color.FromArgb(hslColor.R, hslColor.G, hslColor.B);
        }

        private static long HashInt(long value)
        {
            return (value * 3039394381) + seed;
        }

        /// <summary>
        /// Upper-cases the first character of each piece split on commas and spaces; 'ana maria,
        /// lopez' with a limit of 3 gives 'AML', and an empty name gives an empty string.
        /// </summary>
        public static string GetInitials(string name, int maxNumberOfInitials = int.MaxValue)
        {
            string[] split = name.Split(new[] { ",", " " }, StringSplitOptions.RemoveEmptyEntries);

            string results = "";
            foreach (var s in split)
            {
                results += s.Substring(0, 1).ToUpper();

                if (results.Length >= maxNumberOfInitials)
                    break;
            }

            return results;
        }

        /// <summary>
        /// The parameters shadow the static fields of the same names. With 60 and 40, s is 0.6, l
        /// is 0.4, c is 0.64 and temp is 0.16, so channels lie between 41 and 163; hue 0 gives
        /// (163, 41, 41).
        /// </summary>
        public static System.Drawing.Color HslToRgb(int hue, int saturation, int light)
        {
            double h, s, l;
            double r = 1, g = 1, b = 1;

            h = (double)hue / 360;
            s = (double)saturation / 100;
            l = (double)light / 100;

            var c = (l < 0.5) ? l * (1 + s) : l + s - l * s;
            var temp = 2 * l - c;

            if (s != 0)
            {
                r = GetHue(temp, c, h + (double)1 / 3);
                g = GetHue(temp, c, h);
                b = GetHue(temp, c, h - (double)1 / 3);
            }

            return System.Drawing.Color.FromArgb(
                (byte)Math.Round(r * 255),
                (byte)Math.Round(g * 255),
                (byte)Math.Round(b * 255));
        }

        /// <summary>
        /// t is wrapped into 0..1. The channel then ramps from p to q below 1/6, holds at q until
        /// 1/2, falls back to p by 2/3, and is p elsewhere.
        /// </summary>
        private static double GetHue(double p, double q, double t)
        {
            double result = p;
            if (t < 0) t += 1;
            if (t > 1) t -= 1;

            if (t < (double)1 / 6)
                result = p + (q - p) * 6 * t;
            else if (t < (double)1 / 2)
                result = q;
            else if (t < (double)2 / 3)
                result = p + (q - p) * ((double)2 / 3 - t) * 6;

            return result;
        }
    }
}
