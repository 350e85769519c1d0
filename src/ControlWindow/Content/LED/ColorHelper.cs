/*
 * Converts between HSL and RGB colours, and maps colours to positions on a picker surface where x
 * is hue and y is inverted saturation, the same layout LEDColorCanvas paints.
 * RgbToCanvasCoordinates builds on RGBtoHSL, while HslToColor is the forward conversion used to
 * paint and pick. It also reads a single pixel from a WriteableBitmap back buffer and builds
 * per-channel tables that fade a colour linearly down to zero.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ElmeZa.UI.ControlWindow.Content.LED
{
    public class ColorHelper
    {
        public Color HslToColor(double h, double s, double l)
        {
            // Wraps any hue into [0, 360), e.g. -30 becomes 330 and 400 becomes 40; saturation and
            // lightness are clamped to [0, 1].
            h = (h % 360.0 + 360.0) % 360.0;
            s = Math.Max(0.0, Math.Min(1.0, s));
            l = Math.Max(0.0, Math.Min(1.0, l));

            // Worked case h=0, s=1, l=0.5: chroma 1, secondary 0, offset 0, so the first branch
            // gives pure red (255, 0, 0).
            double chroma = (1.0 - Math.Abs(2.0 * l - 1.0)) * s;
            double secondary = chroma * (1.0 - Math.Abs(h / 60.0 % 2.0 - 1.0));
            double offset = l - chroma / 2.0;

            double red, green, blue;
            // Each 60-degree sector of the hue circle assigns chroma, the secondary value and zero
            // to a different channel order.
            if (h < 60.0)
            {
                red = chroma; green = secondary; blue = 0.0;
            }
            else if (h < 120.0)
            {
                red = secondary; green = chroma; blue = 0.0;
            }
            else if (h < 180.0)
            {
                red = 0.0; green = chroma; blue = secondary;
            }
            else if (h < 240.0)
            {
                red = 0.0; green = secondary; blue = chroma;
            }
            else if (h < 300.0)
            {
                red = secondary; green = 0.0; blue = chroma;
            }
            else
            {
                red = chroma; green = 0.0; blue = secondary;
            }

            // The cast truncates rather than rounds, e.g. a channel of 0.5 becomes 127.5 and then
            // 127.
            byte r = (byte)((red + offset) * 255.0);
            byte g = (byte)((green + offset) * 255.0);
            byte b = (byte)((blue + offset) * 255.0);
            return Color.FromRgb(r, g, b);
        }

        /// <summary>
        /// Inverse of HslToColor: H comes out in [0, 360), and S and L come out in [0, 1].
        /// </summary>
        public void RGBtoHSL(byte R, byte G, byte B, out double H, out double S, out double L)
        {
            double red = R / 255.0;
            double green = G / 255.0;
            double blue = B / 255.0;
            double max = Math.Max(red, Math.Max(green, blue));
            double min = Math.Min(red, Math.Min(green, blue));
            double delta = max - min;

            L = (max + min) / 2.0;
            // A grey has no hue or saturation, so both are reported as zero and only L carries
            // information.
            if (delta == 0.0)
            {
                S = 0.0;
                H = 0.0;
                return;
            }

            if (L < 0.5)
                S = delta / (2.0 * L);
            else
                S = delta / (2.0 - 2.0 * L);

            double hue;
            // Worked case R=255, G=128, B=0: red is max, delta 1, (0.502 - 0) % 6 = 0.502, times
            // 60 gives a hue of about 30.
            if (max == red)
                hue = (green - blue) / delta % 6.0;
            else if (max == green)
                hue = (blue - red) / delta + 2.0;
            else
                hue = (red - green) / delta + 4.0;

            hue *= 60.0;
            // C# % keeps the sign, so red-max colours with blue above green come out negative and
            // are wrapped here into [0, 360).
            if (hue < 0.0)
                hue += 360.0;
            H = hue;
        }

        /// <summary>
        /// Lightness 1 maps to the top (0) and lightness 0 maps to the bottom (height).
        /// </summary>
        public double LToCoordinate(double l, double height)
        {
            l = Math.Max(0.0, Math.Min(1.0, l));
            return (1.0 - l) * height;
        }

        /// <summary>
        /// Lightness is discarded, so colours differing only in lightness land on the same point.
        /// </summary>
        public Point RgbToCanvasCoordinates(byte R, byte G, byte B, double width, double height)
        {
            RGBtoHSL(R, G, B, out double hue, out double saturation, out _);
            double x = hue / 360.0 * width;
            double y = (1.0 - saturation) * height;
            return new Point(x, y);
        }

        /// <summary>
        /// Reads one 32-bit pixel while the bitmap is locked, indexing rows as PixelWidth ints
        /// each.
        /// </summary>
        public unsafe int ReadPixelColor(WriteableBitmap colorBitmap, int x, int y)
        {
            colorBitmap.Lock();
            int* pBackBuffer = (int*)colorBitmap.BackBuffer;
            int pixel = pBackBuffer[x + y * colorBitmap.PixelWidth];
            colorBitmap.Unlock();
            return pixel;
        }

        /// <summary>
        /// Example arraySize 5, colorR 200: step 50 gives 200, 150, 100, 50, 0. With arraySize 1
        /// the loop does not run, so only index 0 is set.
        /// </summary>
        public void CalculateRGBtoZero(int arraySize, byte colorR, byte colorG, byte colorB, out byte[] tableR, out byte[] tableG, out byte[] tableB)
        {
            tableR = new byte[arraySize];
            tableG = new byte[arraySize];
            tableB = new byte[arraySize];
            tableR[0] = colorR;
            tableG[0] = colorG;
            tableB[0] = colorB;

            double currentR = colorR;
            double currentG = colorG;
            double currentB = colorB;
            int value = 0;
            double stepR = (double)colorR / (arraySize - 1);
            double stepG = (double)colorG / (arraySize - 1);
            double stepB = (double)colorB / (arraySize - 1);

            for (int i = 1; i < arraySize; i++)
            {
                currentR -= stepR;
                value = (int)currentR;
                // Clamps in case floating-point drift pushes the running value just below zero on
                // the last steps.
                if (value < 0)
                    value = 0;
                tableR[i] = (byte)value;

                currentG -= stepG;
                value = (int)currentG;
                if (value < 0)
                    value = 0;
                tableG[i] = (byte)value;

                currentB -= stepB;
                value = (int)currentB;
                if (value < 0)
                    value = 0;
                tableB[i] = (byte)value;
            }
        }
    }
}
