// Replacement for Pencil.Gaming's window and input part, written for this game: the GLFW 2 style
// calls it makes, handed on to GLFW 3 (libglfw.so.3) for the one window the game opens.
using System;
using System.Runtime.InteropServices;

namespace Pencil.Gaming
{
    public enum OpenWindowHint
    {
        NoResize = 0x00020003,
    }

    public enum WindowMode
    {
        Window,
    }

    public enum GlfwEnableCap
    {
        MouseCursor = 0x00033001,
    }

    public enum WindowParam
    {
        Opened,
    }

    public enum Key
    {
        Space = 32,
        Escape = 256,
    }

    public static class Glfw
    {
        private const String Lib = "libglfw.so.3";
        private const Int32 CursorDisabled = 0x00034003;

        /// <summary>
        /// The window that <see cref="OpenWindow"/> created, or zero before that.
        /// </summary>
        internal static IntPtr Window { get; private set; }

        [DllImport(Lib)] private static extern Int32 glfwInit();
        [DllImport(Lib)] private static extern void glfwTerminate();
        [DllImport(Lib)] private static extern void glfwWindowHint(Int32 hint, Int32 value);
        [DllImport(Lib)] private static extern IntPtr glfwCreateWindow(Int32 width, Int32 height, String title, IntPtr monitor, IntPtr share);
        [DllImport(Lib)] private static extern void glfwMakeContextCurrent(IntPtr window);
        [DllImport(Lib)] private static extern void glfwSetWindowTitle(IntPtr window, String title);
        [DllImport(Lib)] private static extern void glfwSetInputMode(IntPtr window, Int32 mode, Int32 value);
        [DllImport(Lib)] private static extern void glfwSwapInterval(Int32 interval);
        [DllImport(Lib)] private static extern void glfwPollEvents();
        [DllImport(Lib)] private static extern void glfwSetTime(Double time);
        [DllImport(Lib)] private static extern Double glfwGetTime();
        [DllImport(Lib)] private static extern Int32 glfwWindowShouldClose(IntPtr window);
        [DllImport(Lib)] private static extern Int32 glfwGetKey(IntPtr window, Int32 key);
        [DllImport(Lib)] internal static extern Int32 glfwGetMouseButton(IntPtr window, Int32 button);
        [DllImport(Lib)] private static extern void glfwGetCursorPos(IntPtr window, out Double x, out Double y);
        [DllImport(Lib)] private static extern void glfwSwapBuffers(IntPtr window);

        public static Boolean Init()
        {
            return glfwInit() == 1;
        }

        public static void OpenWindowHint(OpenWindowHint hint, Int32 value)
        {
            // GLFW 3 asks whether the window may be resized, GLFW 2 whether it may not.
            glfwWindowHint((Int32)hint, value == 0 ? 1 : 0);
        }

        public static Boolean OpenWindow(Int32 width, Int32 height, Int32 red, Int32 green, Int32 blue, Int32 alpha,
            Int32 depth, Int32 stencil, WindowMode mode)
        {
            Int32[] bits = { red, green, blue, alpha, depth, stencil };
            for (Int32 i = 0; i < bits.Length; i++)
            {
                // GLFW_RED_BITS and the five after it.
                glfwWindowHint(0x00021001 + i, bits[i]);
            }

            Window = glfwCreateWindow(width, height, String.Empty, IntPtr.Zero, IntPtr.Zero);
            glfwMakeContextCurrent(Window);
            return Window != IntPtr.Zero;
        }

        public static void SetWindowTitle(String title)
        {
            glfwSetWindowTitle(Window, title);
        }

        public static void Disable(GlfwEnableCap cap)
        {
            // A disabled cursor is hidden and captured, so its position keeps counting past the
            // window's edge.
            glfwSetInputMode(Window, (Int32)cap, CursorDisabled);
        }

        public static void SwapInterval(Boolean sync)
        {
            glfwSwapInterval(sync ? 1 : 0);
        }

        public static void PollEvents()
        {
            glfwPollEvents();
        }

        public static void SetTime(Double time)
        {
            glfwSetTime(time);
        }

        public static Double GetTime()
        {
            return glfwGetTime();
        }

        /// <summary>
        /// <see cref="WindowParam.Opened"/> is 1 while the window is open and not asked to close.
        /// </summary>
        public static Int32 GetWindowParam(WindowParam param)
        {
            return Window != IntPtr.Zero && glfwWindowShouldClose(Window) == 0 ? 1 : 0;
        }

        public static Boolean GetKey(Char key)
        {
            // GLFW 3 codes the letter keys by their upper case character, as the callers pass them.
            return glfwGetKey(Window, key) == 1;
        }

        public static Boolean GetKey(Key key)
        {
            return glfwGetKey(Window, (Int32)key) == 1;
        }

        public static void GetMousePos(out Int32 x, out Int32 y)
        {
            Double dx;
            Double dy;
            glfwGetCursorPos(Window, out dx, out dy);
            x = (Int32)Math.Floor(dx);
            y = (Int32)Math.Floor(dy);
        }

        public static void SwapBuffers()
        {
            glfwSwapBuffers(Window);
        }

        public static void Terminate()
        {
            glfwTerminate();
            Window = IntPtr.Zero;
        }
    }

    /// <summary>
    /// The mouse buttons at the moment of the call.
    /// </summary>
    public struct MouseState
    {
        public Boolean LeftButton { get; private set; }

        public static MouseState GetMouseState()
        {
            // Before a window exists no button is pressed.
            return new MouseState
            {
                LeftButton = Glfw.Window != IntPtr.Zero && Glfw.glfwGetMouseButton(Glfw.Window, 0) == 1,
            };
        }
    }
}
