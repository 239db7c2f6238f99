using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using Pencil.Gaming;
using Pencil.Gaming.Audio;
using Xunit;

// One window and one working directory at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LudumDare26.Tests
{
    /// <summary>
    /// Reaches the game's private members, and runs the built game as a player does.
    /// </summary>
    internal static class Game
    {
        private const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

        /// <summary>
        /// A program in the state that Init leaves, with no blocks, enemies or packs yet.
        /// </summary>
        public static Program New(GameState state)
        {
            Program p = new Program();
            Set(p, "Blocks", new List<Block>());
            Set(p, "Enemies", new List<Enemy>());
            Set(p, "HealthPacks", new List<HealthPack>());
            Set(p, "RandomInstance", new Random(1));
            Set(p, "ZBuffer", new Single[Program.PixelWidth * Program.PixelHeight]);
            Set(p, "ForegroundBuffer", new Enemy[Program.PixelWidth * Program.PixelHeight]);
            p.PlayerHealth = 1.0f;
            p.PlayerX = 0.5f;
            p.PlayerZ = 0.5f;
            Set(p, "hurt", new Sound(Resource("Hurt.wav"), "wav"));
            Set(p, "shoot", new Sound(Resource("Shoot.wav"), "wav"));
            Set(p, "HealthPackSound", new Sound(Resource("HealthPack.wav"), "wav"));
            Set(p, "font", new Texture2D(Resource("Font.png")));
            Set(p, "state", state);
            return p;
        }

        public static T Get<T>(Object o, String name)
        {
            FieldInfo field = o.GetType().GetField(name, Members);
            return (T)(field != null ? field.GetValue(o) : o.GetType().GetProperty(name, Members).GetValue(o));
        }

        public static void Set(Object o, String name, Object value)
        {
            FieldInfo field = o.GetType().GetField(name, Members);
            if (field != null)
            {
                field.SetValue(o, value);
            }
            else
            {
                o.GetType().GetProperty(name, Members).SetValue(o, value);
            }
        }

        public static void Call(Object o, String name, params Object[] args)
        {
            o.GetType().GetMethod(name, Members).Invoke(o, args);
        }

        /// <summary>
        /// Runs the action in a new, empty working directory, where the game keeps its highscore.
        /// </summary>
        public static void InNewDirectory(Action action)
        {
            String old = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                action();
            }
            finally
            {
                Environment.CurrentDirectory = old;
            }
        }

        public static Boolean IsWhite(UInt32 color)
        {
            return (color & 0xFFFFFF) == 0xFFFFFF;
        }

        public static String Run(String file, String args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                String output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Acts as the player with xdotool, then lets the window take the events.
        /// </summary>
        public static void Player(String xdotoolArgs)
        {
            Run("xdotool", xdotoolArgs);
            Thread.Sleep(150);
            Glfw.PollEvents();
        }

        /// <summary>
        /// Starts the built game as the README does, from the folder that holds it.
        /// </summary>
        public static Process Start()
        {
            // The test host may run a shadow copy of the game; the build's own copy has its library beside it.
            String exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LudumDare26.exe");
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"")
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(exe),
                RedirectStandardError = true,
            });
        }

        public static String WaitForWindow()
        {
            String id = Run("timeout", "30 xdotool search --sync --onlyvisible --name \"^Dungeon of the Rectangles$\"").Trim();
            Assert.NotEqual("", id);
            return id;
        }

        public static Bitmap Screenshot(String window)
        {
            String file = Path.GetTempFileName() + ".png";
            Run("import", "-window " + window + " " + file);
            return new Bitmap(file);
        }

        private static Stream Resource(String name)
        {
            return typeof(Program).Assembly.GetManifestResourceStream("LudumDare26." + name);
        }
    }

    /// <summary>
    /// The game's window, opened through the game's Glfw as Program.Run opens it.
    /// </summary>
    internal sealed class Window : IDisposable
    {
        public Window()
        {
            Glfw.Init();
            Glfw.OpenWindowHint(OpenWindowHint.NoResize, 1);
            Glfw.OpenWindow(Program.WindowWidth, Program.WindowHeight, 8, 8, 8, 8, 24, 0, WindowMode.Window);
            Glfw.SetWindowTitle("Dungeon of the Rectangles");
            Glfw.Disable(GlfwEnableCap.MouseCursor);
            Glfw.PollEvents();
        }

        public void Dispose()
        {
            Glfw.Terminate();
        }
    }
}
