// Replacement for Pencil.Gaming's OpenGL part, written for this game: the fixed-function calls it
// makes, handed on to the system's OpenGL (libGL.so.1), with OpenGL's own enum values.
using System;
using System.Runtime.InteropServices;
using Pencil.Gaming.MathUtils;

namespace Pencil.Gaming.Graphics
{
    /// <summary>
    /// Only the enum values this game passes are defined here; Pencil.Gaming's enums of the same
    /// names hold many more of OpenGL's constants.
    /// </summary>
    public enum MatrixMode
    {
        Modelview = 0x1700,
        Projection = 0x1701,
    }

    public enum EnableCap
    {
        TextureRectangle = 0x84F5,
    }

    public enum TextureTarget
    {
        TextureRectangle = 0x84F5,
    }

    public enum TextureParameterName
    {
        TextureMagFilter = 0x2800,
        TextureMinFilter = 0x2801,
    }

    public enum TextureMagFilter
    {
        Nearest = 0x2600,
    }

    public enum PixelInternalFormat
    {
        Rgba = 0x1908,
    }

    public enum PixelFormat
    {
        Bgra = 0x80E1,
    }

    public enum PixelType
    {
        UnsignedByte = 0x1401,
    }

    public enum BeginMode
    {
        Quads = 0x0007,
    }

    public static class GL
    {
        private const String Lib = "libGL.so.1";

        [DllImport(Lib)] private static extern void glViewport(Int32 x, Int32 y, Int32 width, Int32 height);
        [DllImport(Lib)] private static extern void glMatrixMode(MatrixMode mode);
        [DllImport(Lib)] private static extern void glLoadIdentity();
        [DllImport(Lib)] private static extern void glOrtho(Double left, Double right, Double bottom, Double top, Double zNear, Double zFar);
        [DllImport(Lib)] private static extern void glEnable(EnableCap cap);
        [DllImport(Lib)] private static extern void glGenTextures(Int32 n, out Int32 textures);
        [DllImport(Lib)] private static extern void glBindTexture(TextureTarget target, Int32 texture);
        [DllImport(Lib)] private static extern void glTexParameteri(TextureTarget target, TextureParameterName name, Int32 param);
        [DllImport(Lib)] private static extern void glTexImage2D(TextureTarget target, Int32 level, PixelInternalFormat internalFormat,
            Int32 width, Int32 height, Int32 border, PixelFormat format, PixelType type, IntPtr pixels);
        [DllImport(Lib)] private static extern void glBegin(BeginMode mode);
        [DllImport(Lib)] private static extern void glTexCoord2f(Single s, Single t);
        [DllImport(Lib)] private static extern void glVertex2f(Single x, Single y);
        [DllImport(Lib)] private static extern void glEnd();
        [DllImport(Lib)] private static extern void glDeleteTextures(Int32 n, ref Int32 textures);

        public static void Viewport(Int32 x, Int32 y, Int32 width, Int32 height) { glViewport(x, y, width, height); }

        public static void MatrixMode(MatrixMode mode) { glMatrixMode(mode); }

        public static void LoadIdentity() { glLoadIdentity(); }

        public static void Ortho(Double left, Double right, Double bottom, Double top, Double zNear, Double zFar)
        {
            glOrtho(left, right, bottom, top, zNear, zFar);
        }

        public static void Enable(EnableCap cap) { glEnable(cap); }

        public static void GenTextures(Int32 n, out Int32 textures) { glGenTextures(n, out textures); }

        public static void BindTexture(TextureTarget target, Int32 texture) { glBindTexture(target, texture); }

        public static void TexParameter(TextureTarget target, TextureParameterName name, Int32 param)
        {
            glTexParameteri(target, name, param);
        }

        public static void TexImage2D<T>(TextureTarget target, Int32 level, PixelInternalFormat internalFormat,
            Int32 width, Int32 height, Int32 border, PixelFormat format, PixelType type, T[] pixels) where T : struct
        {
            // The array is pinned so that OpenGL reads it in place.
            GCHandle handle = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            try
            {
                glTexImage2D(target, level, internalFormat, width, height, border, format, type, handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }

        public static void Begin(BeginMode mode) { glBegin(mode); }

        public static void TexCoord2(Vector2 v) { glTexCoord2f(v.X, v.Y); }

        public static void Vertex2(Vector2 v) { glVertex2f(v.X, v.Y); }

        public static void End() { glEnd(); }

        public static void DeleteTextures(Int32 n, ref Int32 textures) { glDeleteTextures(n, ref textures); }
    }
}
