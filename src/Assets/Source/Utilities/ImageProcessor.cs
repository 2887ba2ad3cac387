/*
 * Texture helpers that work on the CPU through GetPixels and SetPixels. Posterize quantizes and
 * brightens each pixel and can cut the image to a circle through alpha. It writes the result to a
 * new ARGB32 texture and can pass it to ResizeTexture for a square output. ResizeTexture maps each
 * target pixel back to source coordinates and samples by nearest pixel, bilinear blend or box
 * average.
 */
using UnityEngine;
using System.Collections.Generic;

public class ImageProcessor
{
    public enum ImageFilterMode : int
    {
        Nearest = 0,
        Biliner = 1,
        Average = 2
    }

    public ImageProcessor()
    {
    }

    /// <summary>
    /// levels is the number of quantization steps per channel; the large default leaves colors
    /// almost unchanged apart from the brightening.
    /// </summary>
    public static Texture2D Posterize(Texture2D source, int levels = 10000, bool circle = true, int forceSize = -1)
    {
        int w = source.width;
        int h = source.height;
        List<TextureFormat> supported = new List<TextureFormat>();
        supported.Add(TextureFormat.ARGB32);
        supported.Add(TextureFormat.RGBA32);
        supported.Add(TextureFormat.BGRA32);
        supported.Add(TextureFormat.RGB24);
        supported.Add(TextureFormat.Alpha8);
        supported.Add(TextureFormat.DXT1);
        supported.Add(TextureFormat.DXT5);

        // Any other format comes back as the same source object, with no quantizing, masking or
        // resizing.
        if (!supported.Contains(source.format))
        {
            return source;
        }

        Color[] pixels = source.GetPixels();

        // Integer division puts the centre on a whole pixel, e.g. a width of 9 gives x 4. The
        // circle's radius is half the width, so the height does not affect it.
        Vector2 mid = new Vector2(w / 2, h / 2);
        for (int i = 0; i < pixels.Length; i++)
        {
            Color c = pixels[i];
            // Each channel is truncated to a multiple of 1/levels. For example, with levels 4 and
            // red 0.6, 2.4 truncates to 2, giving 0.5, which the 1.3 boost raises to 0.65.
            float red = ((float)(int)(c.r * levels)) / levels;
            float green = ((float)(int)(c.g * levels)) / levels;
            float blue = ((float)(int)(c.b * levels)) / levels;
            float alpha = 1;
            red *= 1.3f;
            green *= 1.3f;
            blue *= 1.3f;
            // GetPixels returns rows one after another, so the flat index splits into column i % w
            // and row i / w.
            int xPos = i % w;
            int yPos = i / w;
            Vector2 pos = new Vector2(xPos, yPos);
            float distance = Vector2.Distance(pos, mid);

            float bound = 0;

            // Without circle every pixel stays opaque; with it, pixels inside the radius stay
            // opaque and those beyond it become fully transparent.
            if (!circle || distance < w / 2-bound)
            {
                alpha = 1;
            }
            else if (distance > w / 2 + bound)
            {
                alpha = 0;
            }
            else
            {
                alpha = ((distance - w / 4 + bound) / bound) * 0.5f;
            }

            pixels[i] = new Color(red, green, blue, alpha);
        }

        // The new texture has no mipmaps, and its alpha holds the circular mask.
        Texture2D output = new Texture2D(source.width, source.height, TextureFormat.ARGB32, false);
        output.SetPixels(pixels);
        output.Apply();

        if (forceSize > 0)
        {
            // Box averaging to a forceSize by forceSize square, whatever the source's aspect
            // ratio.
            output = ResizeTexture(output, ImageFilterMode.Average, forceSize, forceSize);
        }

        return output;
    }

    /// <summary>
    /// Reads mip level 0 only; the float target sizes are truncated to whole pixels.
    /// </summary>
    public static Texture2D ResizeTexture(Texture2D pSource, ImageFilterMode pFilterMode, float xWidth, float xHeight)
    {
        
        //*** Variables
        int i = 0;
        Color[] ourColors = pSource.GetPixels(0);
        Vector2 sourceSize = new Vector2(pSource.width, pSource.height);
        Texture2D result = new Texture2D((int)xWidth, (int)xHeight, TextureFormat.RGBA32, false);
        int len = (int)xWidth * (int)xHeight;
        Color[] resultColors = new Color[len];
        // Source pixels per target pixel on each axis, e.g. 256 down to 64 gives 4.
        Vector2 ratio = new Vector2(sourceSize.x / xWidth, sourceSize.y / xHeight);

        //*** Performance vars
        float fpx, fpy;

        Vector2 fcords = new Vector2();

        
        int x, y = 0;
        for (i = 0; i < len; i++)
        {
            
            // The flat target index splits into column and row, which are then scaled onto the
            // source, e.g. target column 10 at ratio 4 lands on source x 40.
            fpx = i % xWidth;
            fpy = Mathf.Floor(i / xWidth);

            //*** Calculate the position on the original canvas
            fcords.x = fpx / xWidth * sourceSize.x;
            fcords.y = fpy / xHeight * sourceSize.y;

            if (pFilterMode == ImageFilterMode.Nearest)
            {
                //*** Nearest neighbour
                fcords.x = Mathf.Min(Mathf.Round(fcords.x), sourceSize.x - 1);
                fcords.y = Mathf.Min(Mathf.Round(fcords.y), sourceSize.y - 1);

                //*** Get position of the closest pixel on our Source Canvas

                x = (int)fcords.x;
                y = (int)fcords.y;

                int pos = (int)(y * sourceSize.x + x);
                resultColors[i] = ourColors[pos];
            }
            else if (pFilterMode == ImageFilterMode.Biliner)
            {
                //*** Biliner

                //*** Get Ratios
                float ratioX = fcords.x-Mathf.Floor(fcords.x);
                float ratioY = fcords.y - Mathf.Floor(fcords.y);

                //*** Get Pixelposition
                int x1 = (int)Mathf.Floor(fcords.y) * (int)(sourceSize.x) + (int)Mathf.Floor(fcords.x);
                int x2 = (int)Mathf.Floor(fcords.y) * (int)(sourceSize.x) + (int)Mathf.Min(Mathf.Ceil(fcords.x), sourceSize.x - 1);
                int x3 = (int)Mathf.Min(Mathf.Ceil(fcords.y), sourceSize.y - 1) * (int)(sourceSize.x) + (int)Mathf.Floor(fcords.x);
                int x4 = (int)Mathf.Min(Mathf.Ceil(fcords.y), sourceSize.y - 1) * (int)(sourceSize.x) + (int)Mathf.Min(Mathf.Ceil(fcords.x), sourceSize.x - 1);

                //*** Interpolate colors
                resultColors[i] = Color.Lerp(Color.Lerp(ourColors[x1], ourColors[x2], ratioX), Color.Lerp(ourColors[x3], ourColors[x4], ratioX), ratioY);
                
            }
            else if (pFilterMode == ImageFilterMode.Average)
            {
                //*** Average

                //*** Calculate grid around point
                int xFrom = (int)Mathf.Max(Mathf.Floor(fcords.x - ratio.x * 0.5f), 0);
                int xTo = (int)Mathf.Min(Mathf.Ceil(fcords.x + ratio.x * 0.5f), sourceSize.x);
                int yFrom = (int)Mathf.Max(Mathf.Floor(fcords.y - ratio.y * 0.5f), 0);
                int yTo = (int)Mathf.Min(Mathf.Ceil(fcords.y + ratio.y * 0.5f), sourceSize.y);

                //*** Loop and accumulate
                Color oColorTemp = new Color();
                float gridCount = 0;
                for (y = yFrom; y < yTo; y++)
                {
                    for (x = xFrom; x < xTo; x++)
                    {

                        //*** Get Color
                        oColorTemp += ourColors[(int)(y * sourceSize.x + x)];

                        //*** Sum
                        gridCount++;
                    }
                }

                //*** Average Color
                resultColors[i] = oColorTemp / gridCount;

            }
            
        }

        //*** Write back
        result.SetPixels(resultColors);
        result.Apply();
        
        return result;
    }
    

}
