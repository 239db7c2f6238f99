using System;
using System.IO;
using System.Drawing;
using Pencil.Gaming.MathUtils;

namespace LudumDare26
{
    /// <summary>
    /// Texture2D - a texture!
    /// </summary>
    public class Texture2D
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Texture2D"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        public Texture2D(Int32 width, Int32 height)
        {
            this.Pixels = new UInt32[width * height];
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Texture2D"/> class.
        /// </summary>
        /// <param name="str">The stream to load the texture from.</param>
        public Texture2D(Stream str)
        {
            // Bitmap.GetPixel().ToArgb() yields the same A,R,G,B byte layout that ColorFromUint
            // and UintFromColor use.
            using (Bitmap bmp = new Bitmap(str))
            {
                this.Width = bmp.Width;
                this.Height = bmp.Height;
                this.Pixels = new UInt32[this.Width * this.Height];
                for (Int32 x = 0; x < bmp.Width; x++)
                {
                    for (Int32 y = 0; y < bmp.Height; y++)
                    {
                        Int32 pixel = bmp.GetPixel(x, y).ToArgb();
                        this.SetPixel(x, y, (UInt32)pixel);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the image pixels.
        /// </summary>
        /// <value>The pixels.</value>
        public UInt32[] Pixels
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the texture's width.
        /// </summary>
        /// <value>The width.</value>
        public Int32 Width
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the texture's height.
        /// </summary>
        /// <value>The height.</value>
        public Int32 Height
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the texture's pixel at a position.
        /// </summary>
        /// <returns>The pixel.</returns>
        /// <param name="x">The X position.</param>
        /// <param name="y">The Y position.</param>
        public UInt32 GetPixel(Int32 x, Int32 y)
        {
            return Pixels[y * Width + x];
        }

        /// <summary>
        /// Sets the pixel at a certain position.
        /// </summary>
        /// <param name="x">The X position.</param>
        /// <param name="y">The Y position.</param>
        /// <param name="value">The value.</param>
        public void SetPixel(Int32 x, Int32 y, UInt32 value)
        {
            // There is no bounds check here. An x past Width wraps into the next row, and an index
            // outside the array throws.
            Pixels[y * Width + x] = value;
        }

        /// <summary>
        /// Gets the color from an ARGB uint.
        /// </summary>
        /// <param name="a">Alpha.</param>
        /// <param name="r">Red.</param>
        /// <param name="g">Green.</param>
        /// <param name="b">Blue.</param>
        /// <param name="color">Color.</param>
        public static void ColorFromUint(out Byte a, out Byte r, out Byte g, out Byte b, UInt32 color)
        {
            // Example: 0xFF112233 gives a=0xFF, r=0x11, g=0x22, b=0x33.
            a = (Byte)((color >> 24) & 0xFF);
            r = (Byte)((color >> 16) & 0xFF);
            g = (Byte)((color >> 8) & 0xFF);
            b = (Byte)((color >> 0) & 0xFF);
        }

        /// <summary>
        /// Creates the color from ARGB components.
        /// </summary>
        /// <returns>A color value.</returns>
        /// <param name="a">The alpha.</param>
        /// <param name="r">The red.</param>
        /// <param name="g">The green.</param>
        /// <param name="b">The blue.</param>
        public static UInt32 UintFromColor(Byte a, Byte r, Byte g, Byte b)
        {
            return ((UInt32)a << 24) | ((UInt32)r << 16) | ((UInt32)g << 8) | b;
        }

        /// <summary>
        /// Draws the texture to another texture.
        /// </summary>
        /// <param name="tex">The texture to draw to.</param>
        /// <param name="pos">The position to draw to - top left corner.</param>
        public void DrawTo(Texture2D tex, Vector2i pos)
        {
            this.DrawTo(tex, pos, (i, j) => { });
        }

        /// <summary>
        /// Draws the texture to another texture.
        /// </summary>
        /// <param name="tex">The texture to draw to.</param>
        /// <param name="pos">The position to draw to - top left corner.</param>
        /// <param name="act">Action per point.</param>
        public void DrawTo(Texture2D tex, Vector2i pos, Action<Int32, Int32> act)
        {
            // The target is not clipped. Drawing partly outside tex throws or wraps rows.
            for (Int32 x = 0; x < this.Width; x++)
            {
                for (Int32 y = 0; y < this.Height; y++)
                {
                    tex.SetPixel(x + pos.X, y + pos.Y, this.GetPixel(x, y));
                    act(x + pos.X, y + pos.Y);
                }
            }
        }

        /// <summary>
        /// Draws the texture to another texture.
        /// </summary>
        /// <param name="tex">The texture to draw to.</param>
        /// <param name="pos">The position to draw to.</param>
        /// <param name="region">The region of the texture to draw to.</param>
        public void DrawTo(Texture2D tex, Vector2i pos, Rectanglei region)
        {
            // Copies columns Left..Right-1 and rows Top..Bottom-1 of this texture, so the region's
            // top-left lands exactly on pos.
            for (Int32 x = region.Left; x < region.Right; x++)
            {
                for (Int32 y = region.Top; y < region.Bottom; y++)
                {
                    tex.SetPixel(x + pos.X - region.Left, y + pos.Y - region.Top, this.GetPixel(x, y));
                }
            }
        }

        /// <summary>
        /// Clears the texture.
        /// </summary>
        /// <param name="color">Color.</param>
        public void Clear(UInt32 color)
        {
            this.Fill((x, y) => color);
        }

        /// <summary>
        /// Fills a texture with a color.
        /// </summary>
        /// <param name="colorFunc">Color function, function to return a color, given X and Y.</param>
        public void Fill(Func<Int32, Int32, UInt32> colorFunc)
        {
            // Every pixel is visited once. The callback gets its coordinates, and its result
            // replaces the pixel.
            for (Int32 x = 0; x < this.Width; x++)
            {
                for (Int32 y = 0; y < this.Height; y++)
                {
                    this.SetPixel(x, y, colorFunc(x, y));
                }
            }
        }
    }
}
