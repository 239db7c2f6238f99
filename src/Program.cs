using System;
using System.Reflection;
using System.Collections.Generic;
using Pencil.Gaming;
using Pencil.Gaming.Graphics;
using Pencil.Gaming.MathUtils;
using Pencil.Gaming.Audio;

namespace LudumDare26
{
    /// <summary>
    /// This class creates a texture with a fixed width and height that is in the entire window.
    /// It is software rendered to, therefore not using OpenGL's OpenGL.Draw functions.
    /// It's on top of a texture, therefore not messing up the BackBuffer.
    /// </summary>
    public class Program : Texture2D, IDisposable
    {
        /// <summary>
        /// The width of the software rendered window.
        /// </summary>
        public const int WindowWidth = 800;

        /// <summary>
        /// The height of the software rendered window,
        /// </summary>
        public const int WindowHeight = 600;

        /// <summary>
        /// The scale of the software renderer.
        /// </summary>
        public const int Scale = 4;

        /// <summary>
        /// Final image width.
        /// </summary>
        public const int PixelWidth = WindowWidth / Scale;

        /// <summary>
        /// Final image height.
        /// </summary>
        public const int PixelHeight = WindowHeight / Scale;

        /// <summary>
        /// The player's radius.
        /// </summary>
        public const float PlayerRadius = 4.0f;

        /// <summary>
        /// Distance to clip with.
        /// </summary>
        public const float ClipDistance = 4.0f;

        /// <summary>
        /// Represent's the game's state.
        /// </summary>
        private GameState state;

        /// <summary>
        /// The texture ID for the OpenGL texture.
        /// </summary>
        private Int32 textureID = -1;

        /// <summary>
        /// The redness near the vignette.
        /// </summary>
        private Single redness;

        /// <summary>
        /// The brightness after the gun is shot.
        /// </summary>
        private Single shotBrightness;

        /// <summary>
        /// A font.
        /// </summary>
        private Texture2D font;

        /// <summary>
        /// The sound used when the player is hurt.
        /// </summary>
        private Sound hurt;
        
        /// <summary>
        /// The sound used when the player shoots.
        /// </summary>
        private Sound shoot;

        /// <summary>
        /// The number of rectangles killed.
        /// </summary>
        private Int32 rectanglesKilled;
        
        /// <summary>
        /// Specifies the font's mappings.
        /// </summary>
        private Dictionary<Char, Rectanglei> fontChars = new Dictionary<Char, Rectanglei>()
        {
            { 'A', new Rectanglei(00, 00, 11, 14) },
            { 'B', new Rectanglei(11, 00, 11, 14) },
            { 'C', new Rectanglei(22, 00, 11, 14) },
            { 'D', new Rectanglei(33, 00, 11, 14) },
            { 'E', new Rectanglei(44, 00, 11, 14) },
            { 'F', new Rectanglei(55, 00, 11, 14) },
            { 'G', new Rectanglei(66, 00, 11, 14) },

            { 'H', new Rectanglei(00, 15, 11, 14) },
            { 'I', new Rectanglei(11, 15, 11, 14) },
            { 'J', new Rectanglei(22, 15, 11, 14) },
            { 'K', new Rectanglei(33, 15, 11, 14) },
            { 'L', new Rectanglei(44, 15, 11, 14) },
            { 'M', new Rectanglei(55, 15, 11, 14) },
            { 'N', new Rectanglei(66, 15, 11, 14) },

            { 'O', new Rectanglei(00, 29, 11, 14) },
            { 'P', new Rectanglei(11, 29, 11, 14) },
            { 'Q', new Rectanglei(22, 29, 11, 14) },
            { 'R', new Rectanglei(33, 29, 11, 14) },
            { 'S', new Rectanglei(44, 29, 11, 14) },
            { 'T', new Rectanglei(55, 29, 11, 14) },
            { 'U', new Rectanglei(66, 29, 11, 14) },

            { 'V', new Rectanglei(00, 45, 11, 14) },
            { 'W', new Rectanglei(11, 45, 11, 14) },
            { 'X', new Rectanglei(22, 45, 11, 14) },
            { 'Y', new Rectanglei(33, 45, 11, 14) },
            { 'Z', new Rectanglei(44, 45, 11, 14) },
            { '0', new Rectanglei(00, 60, 11, 14) },
            { '1', new Rectanglei(11, 60, 11, 14) },
            { '2', new Rectanglei(22, 60, 11, 14) },
            { '3', new Rectanglei(33, 60, 11, 14) },
            { '4', new Rectanglei(44, 60, 11, 14) },
            { '5', new Rectanglei(55, 60, 11, 14) },
            { '6', new Rectanglei(66, 60, 11, 14) },
            { '7', new Rectanglei(00, 74, 11, 14) },
            { '8', new Rectanglei(11, 74, 11, 14) },
            { '9', new Rectanglei(22, 74, 11, 14) },
        };

        /// <summary>
        /// The previous mouse state.
        /// </summary>
        private MouseState previousMS = MouseState.GetMouseState();

        /// <summary>
        /// Pseudo-random number generator.
        /// </summary>
        private Random rand = new Random();

        /// <summary>
        /// The total time since starting the application.
        /// </summary>
        private Single totalTime;

        /// <summary>
        /// The current raw mouse state.
        /// </summary>
        private MouseState currentMS;

        /// <summary>
        /// Intro screen boolean; initially false.
        /// </summary>
        private Boolean hasDrawnByEltavel;

        /// <summary>
        /// End screen boolean; initially false.
        /// </summary>
        private Boolean hasDrawnHighScores;

        /// <summary>
        /// The mouse's X position from the previous frame.
        /// </summary>
        private Int32 mouseX;

        /// <summary>
        /// Creates a new instance of <see cref="Program"/>.
        /// </summary>
        public Program() : base(PixelWidth, PixelHeight)
        {
            // Don't do anything here.
        }

        /// <summary>
        /// Gets a global random instance.
        /// </summary>
        /// <value>The random.</value>
        public static Random RandomInstance
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the player position's Z coordinate.
        /// </summary>
        /// <value>The player position's Z coordinate.</value>
        public Single PlayerZ
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the player position's X coordinate.
        /// </summary>
        /// <value>The player position's X coordinate.</value>
        public Single PlayerX
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the player's position.
        /// It's a getter and a setter.
        /// </summary>
        /// <value>The player's position.</value>
        public Vector2 PlayerPosition
        {
            get
            {
                return new Vector2(PlayerX, PlayerZ);
            }

            set
            {
                this.PlayerX = value.X;
                this.PlayerZ = value.Y;
            }
        }

        /// <summary>
        /// Gets or sets the player's health.
        /// </summary>
        /// <value>The player's health.</value>
        public Single PlayerHealth
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the health pack's sound.
        /// </summary>
        /// <value>The health pack sound.</value>
        public Sound HealthPackSound
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Z buffer data.
        /// </summary>
        /// <value>The Z buffer.</value>
        public Single[] ZBuffer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the foreground buffer data.
        /// </summary>
        /// <value>The foreground buffer.</value>
        public Enemy[] ForegroundBuffer
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a list of every block in the level.
        /// </summary>
        /// <value>The block list.</value>
        public List<Block> Blocks
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a list of every enemy in the level.
        /// </summary>
        /// <value>List of enemies.</value>
        public List<Enemy> Enemies
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a list of every health pack in the level.
        /// </summary>
        /// <value>The health packs.</value>
        public List<HealthPack> HealthPacks
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the previous frame's mouse X.
        /// </summary>
        /// <value>The mouse x.</value>
        public Int32 MouseX
        {
            get
            {
                return mouseX;
            }

            set
            {
                mouseX = value;
            }
        }

        /// <summary>
        /// Gets the player's rotation.
        /// </summary>
        /// <value>The rotation.</value>
        public Single Rotation
        {
            get
            {
                // 500 pixels of horizontal mouse travel turn the view by one radian. For example,
                // mouseX = -1000 gives a rotation of 2 radians.
                return -mouseX / 500.0f;
            }
        }

        /// <summary>
        /// Hurts the player.
        /// </summary>
        public void HurtPlayer()
        {
            this.hurt.Play();
            this.redness = 1.0f;
        }

        /// <summary>
        /// Updates gun actions.
        /// </summary>
        private void UpdateGun()
        {
            currentMS = MouseState.GetMouseState();
            // A shot fires only on the frame the button goes down. Holding the button does not
            // fire again.
            if (currentMS.LeftButton && !previousMS.LeftButton)
            {
                shoot.Play();
                shotBrightness = 0.3f;

                // This is the centre of the 200x150 frame and matches the crosshair drawn in
                // DrawCrossHair.
                Int32 middleX = PixelWidth / 2;
                Int32 middleY = PixelHeight / 2;

                // The foreground buffer holds the nearest enemy at each pixel, or null where a
                // floor or wall is nearest. Walls in front of an enemy therefore block the shot.
                Enemy hit = GetForegroundBufferPixel(middleX, middleY);
                if (hit != null)
                {
                    rectanglesKilled++;
                    Enemy replacement;
                    Boolean blocked;
                    do
                    {
                        // Next(-50, 50) gives -50..49. Adding 0.5 puts the enemy at the centre of
                        // a cell.
                        replacement = new Enemy(this, RandomInstance.Next(-50, 50) + 0.5f, RandomInstance.Next(-50, 50) + 0.5f);
                        blocked = false;
                        foreach (Block blo in Blocks)
                        {
                            // Blocks are drawn with their x negated, so an enemy at X falls in the
                            // block whose X is -Floor(X) - 1. For example, an enemy at 3.5 checks
                            // the block at X = -4, and one at -3.5 the block at X = 3.
                            if (blo.X == -(Int32)Math.Floor(replacement.X) - 1 && blo.Z == (Int32)Math.Floor(replacement.Z))
                            {
                                blocked = true;
                                break;
                            }
                        }
                    }
                    while (blocked);

                    // The replacement is added before the killed enemy is removed, so the enemy
                    // count stays constant.
                    Enemies.Add(replacement);
                    // One kill in four drops a health pack where the killed enemy stood.
                    if (RandomInstance.Next(4) == 0)
                    {
                        HealthPacks.Add(new HealthPack(this, hit.X, hit.Z));
                    }
                    Enemies.Remove(hit);
                }
            }

            // The previous state must be stored every frame, even when nothing is hit, or the edge
            // test above would misfire.
            previousMS = currentMS;
        }

        /// <summary>
        /// Updates movement and rotation.
        /// </summary>
        /// <param name="time">The delta time - time in seconds since the last frame.</param>
        private void UpdateMovement(Single time)
        {
            Vector2 actualMovement = Vector2.Zero;
            if (Glfw.GetKey('W'))
            {
                actualMovement.Y += (Single)Math.Cos(this.Rotation);
                actualMovement.X -= (Single)Math.Sin(this.Rotation);
            }

            if (Glfw.GetKey('S'))
            {
                actualMovement.Y -= (Single)Math.Cos(this.Rotation);
                actualMovement.X += (Single)Math.Sin(this.Rotation);
            }

            if (Glfw.GetKey('A'))
            {
                actualMovement.X -= (Single)Math.Cos(this.Rotation);
                actualMovement.Y -= (Single)Math.Sin(this.Rotation);
            }

            if (Glfw.GetKey('D'))
            {
                actualMovement.X += (Single)Math.Cos(this.Rotation);
                actualMovement.Y += (Single)Math.Sin(this.Rotation);
            }

            // A zero vector is skipped because normalizing it would divide by zero. Normalizing
            // makes diagonal movement no faster than straight movement.
            if (actualMovement != Vector2.Zero)
            {
                actualMovement.Normalize();
            }
            
            // The speed is one world unit per second in any direction.
            actualMovement *= time;
            foreach (Block bl in Blocks)
            {
                // The probe looks ClipDistance times further than the real step. If any block is
                // hit, the whole step is dropped, so there is no sliding along walls.
                if (bl.CollidesWith(actualMovement * ClipDistance))
                {
                    return;
                }
            }

            PlayerX += actualMovement.X;
            PlayerZ += actualMovement.Y;
        }

        /// <summary>
        /// Updates the specified time.
        /// </summary>
        /// <param name="time">The delta time - time in seconds since the last frame.</param>
        private void Update(Single time)
        {
            totalTime += time;
            switch (state)
            {
                case GameState.Intro:
                    break;

                case GameState.GamePlay:
                    // Health at or below zero ends the game. The screen is cleared once here, and
                    // the end text is then drawn over it a single time.
                    if (this.PlayerHealth <= 0.0f)
                    {
                        state = GameState.EndScreen;
                        Clear(0xFF000000U);
                    }

                    // The red tint from HurtPlayer fades from 1 to 0 over one second.
                    if (redness > 0)
                    {
                        redness = Math.Max(redness - time, 0.0f);
                    }
                    else
                    {
                        redness = 0.0f;
                    }

                    // The muzzle flash of 0.3 fades at 2 per second, so it lasts about 0.15 s.
                    if (shotBrightness > 0)
                    {
                        shotBrightness -= time * 2.0f;
                    }
                    else
                    {
                        shotBrightness = 0.0f;
                    }

                    UpdateMovement(time);
                    UpdateGun();

                    foreach (Enemy e in Enemies)
                    {
                        e.Update(time);
                    }

                    foreach (HealthPack pack in HealthPacks)
                    {
                        pack.Update(time);
                    }

                    Int32 o;
                    for (o = 0; o < HealthPacks.Count; o++)
                    {
                        if (HealthPacks[o].ShouldBeRemoved)
                        {
                            // The index is stepped back after a removal so the element that slides
                            // into this slot is not skipped.
                            HealthPacks.RemoveAt(o--);
                        }
                    }

                    Int32 my;
                    // The mouse position is read last. Rotation for movement and drawing in the
                    // next frame uses this value.
                    Glfw.GetMousePos(out mouseX, out my);
                    break;
            }
        }

        /// <summary>
        /// Draws the ground and background.
        /// </summary>
        private void DrawFloorAndCeiling()
        {
            this.Fill((x, y) =>
            {
                // Depth of a floor or ceiling row is 75 / |row - 75|. Row 0 and row 150 are near
                // depth 1, and rows near the middle approach the horizon. Row 75 gives float
                // infinity, which PostProcess turns into black.
                Single adjY = y - (PixelHeight / 2);
                Single color = (PixelHeight / 2) / Math.Abs(adjY);
                SetZBufferPixel(x, y, color);
                // Every frame starts with no enemy at any pixel. Enemies and walls then overwrite
                // this entry where they are nearest.
                SetForegroundBufferPixel(x, y, null);
                return 0xFFFFFFFF;
            });
        }

        /// <summary>
        /// Draws the player's hearts.
        /// </summary>
        private void DrawHearts()
        {
            // Each tenth of health is one heart. Health 0.7 draws 7 red hearts and 3 grey ones,
            // for 10 slots in all.
            Int32 i = (Int32)(this.PlayerHealth * 10.0f);
            for (Int32 k = -5; k < i - 5; k++)
            {
                // Hearts are 2x2 pixels spaced 4 apart, centred on column 100, in rows 147 and
                // 148.
                this.SetPixel(4 * k + 1 + (PixelWidth / 2), PixelHeight - 3, 0xFFFF0000);
                this.SetPixel(4 * k + 1 + (PixelWidth / 2), PixelHeight - 2, 0xFFFF0000);
                this.SetPixel(4 * k + 2 + (PixelWidth / 2), PixelHeight - 3, 0xFFFF0000);
                this.SetPixel(4 * k + 2 + (PixelWidth / 2), PixelHeight - 2, 0xFFFF0000);
            }

            for (Int32 z = -5 + i; z < 5; z++)
            {
                this.SetPixel(4 * z + 1 + (PixelWidth / 2), PixelHeight - 3, 0xFF888888);
                this.SetPixel(4 * z + 1 + (PixelWidth / 2), PixelHeight - 2, 0xFF888888);
                this.SetPixel(4 * z + 2 + (PixelWidth / 2), PixelHeight - 3, 0xFF888888);
                this.SetPixel(4 * z + 2 + (PixelWidth / 2), PixelHeight - 2, 0xFF888888);
            }
        }

        /// <summary>
        /// Draws the cross hair on the screen.
        /// </summary>
        private void DrawCrossHair()
        {
            SetPixel(99, 75, 0xFFFFFFFF);
            // A depth of 1 makes PostProcess apply no distance dimming to the crosshair.
            SetZBufferPixel(99, 75, 1.0f);
            SetPixel(100, 74, 0xFFFFFFFF);
            SetZBufferPixel(100, 74, 1.0f);
            SetPixel(101, 75, 0xFFFFFFFF);
            SetZBufferPixel(101, 75, 1.0f);
            SetPixel(100, 76, 0xFFFFFFFF);
            SetZBufferPixel(100, 76, 1.0f);
        }

        /// <summary>
        /// Draws the string to a texture.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="pos">The position to draw it at..</param>
        private void DrawString(String text, Vector2i pos)
        {
            Int32 x = pos.X;
            foreach (Char c in text)
            {
                // A space only advances the pen by one glyph width.
                if (c == ' ')
                {
                    x += 11;
                    continue;
                }

                // Only A-Z and 0-9 exist in the font map. Any other character, including
                // lowercase, throws KeyNotFoundException.
                Rectanglei r = fontChars[c];
                this.font.DrawTo(this, new Vector2i(x, pos.Y), r);
                x += r.Width;
            }
        }

        /// <summary>
        /// Draws everything to the texture.
        /// </summary>
        private void DrawEverything()
        {
            switch (state)
            {
                case GameState.GamePlay:
                    DrawFloorAndCeiling();
                    DrawWalls();
                    DrawEnemies();
                    DrawCrossHair();
                    DrawHearts();
                    foreach (HealthPack pack in HealthPacks)
                    {
                        pack.Draw();
                    }
                    PostProcess();
                    break;

                case GameState.Intro:
                    Clear(0xFF000000);
                    // The title shows for the first 2.5 s. The screen stays blank until 3 s, and
                    // then the instructions appear and Space starts play.
                    if (totalTime < 2.5f)
                    {
                        // The flag makes the sound play once, not on every intro frame.
                        if (!hasDrawnByEltavel)
                        {
                            this.shoot.Play();
                            hasDrawnByEltavel = true;
                        }

                        DrawString("A GAME BY ELTAVEL", new Vector2i(0, 66));
                    }
                    if (totalTime > 3.0f)
                    {
                        DrawString("USE WASD TO MOVE", new Vector2i(10, 10));
                        DrawString("AND THE MOUSE TO",new Vector2i(10, 24));
                        DrawString("LOOK AROUND", new Vector2i(10, 38));
                        DrawString("USE LEFT MOUSE", new Vector2i(10, 52));
                        DrawString("BUTTON TO SHOOT", new Vector2i(10, 66));
                        DrawString("KILL RECTANGLES", new Vector2i(10, 94));
                        DrawString("PRESS SPACE", new Vector2i(10, 108));
                        DrawString("TO CONTINUE", new Vector2i(10, 122));
                        if (Glfw.GetKey(Key.Space))
                        {
                            state = GameState.GamePlay;
                        }
                    }
                    break;

                case GameState.EndScreen:
                    // The end text is drawn only once, and the same pixels are re-uploaded on
                    // later frames.
                    if (!hasDrawnHighScores)
                    {
                        DrawString("YOU KILLED " + rectanglesKilled.ToString(), new Vector2i(10, 10));
                        DrawString("RECTANGLES", new Vector2i(10, 24));
                        Int32 i;
                        // The highscore file must exist and hold an integer, or ReadAllText or
                        // Parse throws. Because the test uses >=, a tie also counts as a new high
                        // score and is rewritten.
                        if (rectanglesKilled >= (i = Int32.Parse(System.IO.File.ReadAllText("highscore"))))
                        {
                            DrawString("NEW HIGHSCORE", new Vector2i(10, 52));
                            DrawString("PREVIOUS", new Vector2i(10, 80));
                            DrawString("HIGHSCORE WAS", new Vector2i(10, 94));
                            DrawString(i.ToString(), new Vector2i(10, 108));
                            DrawString("EXIT USING ESC", new Vector2i(10, 136));
                            System.IO.File.WriteAllText("highscore", rectanglesKilled.ToString());
                        }
                        hasDrawnHighScores = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Draws the enemies.
        /// </summary>
        private void DrawEnemies()
        {
            foreach (Enemy e in this.Enemies)
            {
                e.Draw();
            }
        }

        /// <summary>
        /// Draws the walls.
        /// </summary>
        private void DrawWalls()
        {
            foreach (Block b in this.Blocks)
            {
                b.Draw();
            }
        }

        /// <summary>
        /// Draws the game.
        /// </summary>
        private void Draw()
        {
            DrawEverything();

            GL.BindTexture(TextureTarget.TextureRectangle, textureID);
            // The texture is re-uploaded every frame. Bgra with unsigned bytes matches the ARGB
            // UInt32 layout on little-endian memory.
            GL.TexImage2D<UInt32>(TextureTarget.TextureRectangle, 0, PixelInternalFormat.Rgba,
                this.Width, this.Height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, this.Pixels);
            {
                GL.Begin(BeginMode.Quads);
                
                GL.TexCoord2(new Vector2(0, 0));
                GL.Vertex2(new Vector2(0, 0));
                
                // Rectangle textures take texel coordinates, not 0..1 coordinates. The 200x150
                // image is therefore stretched by the constants over the 800x600 window.
                GL.TexCoord2(new Vector2(PixelWidth, 0));
                GL.Vertex2(new Vector2(WindowWidth, 0));
                
                GL.TexCoord2(new Vector2(PixelWidth, PixelHeight));
                GL.Vertex2(new Vector2(WindowWidth, WindowHeight));
                
                GL.TexCoord2(new Vector2(0, PixelHeight));
                GL.Vertex2(new Vector2(0, WindowHeight));
                
                GL.End();
            }
            GL.BindTexture(TextureTarget.TextureRectangle, 0);

            Glfw.SwapBuffers();
        }

        /// <summary>
        /// Disposes of a resource.
        /// </summary>
        /// <param name="res">The resource.</param>
        private void DisposeResource(IDisposable res)
        {
            if (res != null)
            {
                res.Dispose();
            }
        }

        /// <summary>
        /// Frees the sounds and the OpenGL texture, then terminates GLFW.
        /// </summary>
        public void Dispose()
        {
            DisposeResource(hurt);
            DisposeResource(shoot);
            DisposeResource(HealthPackSound);
            // The OpenGL texture is deleted here. This must run while the GL context still exists,
            // before Glfw.Terminate.
            GL.DeleteTextures(1, ref this.textureID);
            Glfw.Terminate();
        }

        private static void Main(String[] args)
        {
            using (var program = new Program())
            {
                program.Run();
            }
        }

        /// <summary>
        /// Initializes most things.
        /// </summary>
        private void Init()
        {
            Blocks = new List<Block>();
            Enemies = new List<Enemy>();
            HealthPacks = new List<HealthPack>();
            RandomInstance = new Random();
            for (Int32 i = 0; i < 2000; i++)
            {
                Block b = new Block(this, RandomInstance.Next(-50, 50), RandomInstance.Next(-50, 50));
                // The origin cell stays empty because the player spawns at (0.5, 0.5) inside it.
                Boolean taken = b.X == 0 && b.Z == 0;
                foreach (Block bl in Blocks)
                {
                    if (bl.X == b.X && bl.Z == b.Z)
                    {
                        taken = true;
                        break;
                    }
                }

                // A taken cell retries the same iteration, so exactly 2000 distinct random blocks
                // are added.
                if (taken)
                {
                    i--;
                }
                else
                {
                    Blocks.Add(b);
                }
            }
            // These two loops close the maze with a border ring at -50 and 50 on both axes.
            for (Int32 i = -50; i <= 50; i++)
            {
                Blocks.Add(new Block(this, i, -50));
                Blocks.Add(new Block(this, i, 50));
            }
            for (Int32 i = -50; i <= 50; i++)
            {
                Blocks.Add(new Block(this, -50, i));
                Blocks.Add(new Block(this, 50, i));
            }

            for (Int32 i = 0; i < 1500; i++)
            {
                Enemy enemy = new Enemy(this, RandomInstance.Next(-50, 50) + 0.5f, RandomInstance.Next(-50, 50) + 0.5f);
                Boolean blocked = false;
                foreach (Block bl in Blocks)
                {
                    if (bl.X == -(Int32)Math.Floor(enemy.X) - 1 && bl.Z == (Int32)Math.Floor(enemy.Z))
                    {
                        blocked = true;
                        break;
                    }
                }

                // As with blocks, a blocked spot is retried, so exactly 1500 enemies are placed.
                // Several enemies may share a cell.
                if (blocked)
                {
                    i--;
                }
                else
                {
                    Enemies.Add(enemy);
                }
            }

            ZBuffer = new Single[PixelWidth * PixelHeight];
            ForegroundBuffer = new Enemy[PixelWidth * PixelHeight];
            PlayerHealth = 1.0f;
            PlayerX = 0.5f;
            PlayerZ = 0.5f;
            hurt = new Sound(Assembly.GetEntryAssembly().GetManifestResourceStream("LudumDare26.Hurt.wav"), "wav");
            shoot = new Sound(Assembly.GetEntryAssembly().GetManifestResourceStream("LudumDare26.Shoot.wav"), "wav");
            HealthPackSound = new Sound(Assembly.GetEntryAssembly().GetManifestResourceStream("LudumDare26.HealthPack.wav"), "wav");
            font = new Texture2D(Assembly.GetEntryAssembly().GetManifestResourceStream("LudumDare26.Font.png"));

            // OpenGL setup
            GL.Viewport(0, 0, WindowWidth, WindowHeight);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            // With top = 0 and bottom = WindowHeight, row 0 of the image appears at the top of the
            // window.
            GL.Ortho(0, WindowWidth, WindowHeight, 0.0, 0.0, 1.0);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.Enable(EnableCap.TextureRectangle);
            GL.GenTextures(1, out textureID);
            GL.BindTexture(TextureTarget.TextureRectangle, textureID);
            // Nearest filtering keeps the 4x upscale blocky instead of blurred.
            GL.TexParameter(TextureTarget.TextureRectangle, TextureParameterName.TextureMagFilter, (Int32)TextureMagFilter.Nearest);
            GL.TexParameter(TextureTarget.TextureRectangle, TextureParameterName.TextureMinFilter, (Int32)TextureMagFilter.Nearest);
            GL.BindTexture(TextureTarget.TextureRectangle, 0);
        }

        /// <summary>
        /// Post-processes the screen.
        /// </summary>
        private void PostProcess()
        {
            this.Fill((x, y) =>
            {
                Byte a;
                Byte r;
                Byte g;
                Byte b;
                ColorFromUint(out a, out r, out g, out b, this.GetPixel(x, y));
                // Brightness falls with the square of depth. Depth 1 keeps full colour, and depth
                // 2 gives 0.25.
                Single factor = 1.0f / this.GetZBufferPixel(x, y);
                // Random flicker plus health scaled by 0.9, capped at 1. At full health most
                // pixels stay near full brightness. As health drops, the random term dominates and
                // the image flickers darker.
                Single healthProd = Math.Min((Single)rand.NextDouble() + Math.Max(PlayerHealth, 0.0f) * 0.9f, 1.0f);
                factor *= factor;
                factor *= healthProd;
                // A shot briefly brightens everything by up to 30 %. The final factor is then
                // capped at 1.
                factor *= 1 + shotBrightness;
                factor = Math.Min(factor, 1.0f);
                // Redness reduces only green and blue, tinting the frame red after a hit.
                return UintFromColor(a, 
                    (Byte)(r * factor),
                    (Byte)(g * factor * (1 - redness)),
                    (Byte)(b * factor * (1 - redness)));
            });
        }

        /// <summary>
        /// Run's the game.
        /// </summary>
        public void Run()
        {
            Glfw.Init();
            Glfw.OpenWindowHint(OpenWindowHint.NoResize, 1);
            Glfw.OpenWindow(WindowWidth, WindowHeight, 8, 8, 8, 8, 24, 0, WindowMode.Window);
            Glfw.SetWindowTitle("Dungeon of the Rectangles");
            Glfw.Disable(GlfwEnableCap.MouseCursor);
            Glfw.SwapInterval(true);

            Init();

            Glfw.PollEvents();
            // The timer is reset after loading, so the first frame's delta does not include
            // Init time.
            Glfw.SetTime(0.0);

            while (Glfw.GetWindowParam(WindowParam.Opened) == 1 && !Glfw.GetKey(Key.Escape))
            {
                // The time is read and the timer reset each frame, so delta is the seconds
                // since the previous frame.
                Single delta = (Single)Glfw.GetTime();
                Glfw.SetTime(0.0);
                Update(delta);
                Draw();
                Glfw.PollEvents();
            }
        }

        /// <summary>
        /// Gets the Z buffer pixel.
        /// </summary>
        /// <returns>The z buffer pixel.</returns>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public Single GetZBufferPixel(Int32 x, Int32 y)
        {
            // Row-major like Pixels, with PixelWidth as the stride. There is no bounds check.
            return ZBuffer[y * PixelWidth + x];
        }

        /// <summary>
        /// Sets the Z buffer pixel at a certain position to a value.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="value">The value.</param>
        public void SetZBufferPixel(Int32 x, Int32 y, Single value)
        {
            ZBuffer[y * PixelWidth + x] = value;
        }

        /// <summary>
        /// Gets the foreground buffer's pixel at a position.
        /// </summary>
        /// <returns>The foreground buffer pixel.</returns>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        public Enemy GetForegroundBufferPixel(Int32 x, Int32 y)
        {
            return ForegroundBuffer[y * PixelWidth + x];
        }

        /// <summary>
        /// Sets the foreground buffer's pixel at a position.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <param name="value">The value.</param>
        public void SetForegroundBufferPixel(Int32 x, Int32 y, Enemy value)
        {
            ForegroundBuffer[y * PixelWidth + x] = value;
        }
    }
}
