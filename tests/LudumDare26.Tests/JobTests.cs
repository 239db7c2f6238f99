/*
 * Checks each thing a player sees or does, in two ways. Two tests start the built game as its own
 * mono process and inspect its window with xdotool and screenshots. The rest build a Program with
 * Game.New and call its private Update and DrawEverything directly through reflection. Tests that
 * read keys or the mouse open a Window first, because Game.Player sends real X events and then
 * polls them through Glfw. The assembly attribute in Game.cs keeps these tests from running in
 * parallel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using Pencil.Gaming.MathUtils;
using Xunit;

namespace LudumDare26.Tests
{
    /// <summary>
    /// One test for each thing the game does for a player: start, intro, view, look, move, shoot,
    /// enemy attacks, health packs, end screen and exit.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartOpensTheWindowAndShowsTheIntroThroughTheTexture()
        {
            using (Process game = Game.Start())
            {
                try
                {
                    String window = Game.WaitForWindow();
                    Assert.Contains("Geometry: 800x600", Game.Run("xdotool", "getwindowgeometry " + window));
                    // The title's first cell, then the instructions' first cell: white, four
                    // window pixels to each of the game's pixels, with the corner left black.
                    Boolean drawn = false;
                    // The test takes up to 40 screenshots 200 ms apart. Either cell counts, since
                    // by the time the window is found the intro may be on its title or already on
                    // its instructions. ToArgb() of -1 is 0xFFFFFFFF, opaque white.
                    for (Int32 i = 0; i < 40 && !drawn; i++)
                    {
                        using (Bitmap shot = Game.Screenshot(window))
                        {
                            drawn = (shot.GetPixel(20, 280).ToArgb() == -1 || shot.GetPixel(60, 60).ToArgb() == -1)
                                && shot.GetPixel(780, 580).ToArgb() == Color.Black.ToArgb();
                        }
                        Thread.Sleep(200);
                    }
                    Assert.True(drawn);
                    // The process must still be running after the intro is drawn, so a crash just
                    // after the first frames fails here.
                    Assert.False(game.HasExited);
                }
                finally
                {
                    // The game is killed in finally, so a failed assertion does not leave its
                    // window on the display for the next test.
                    game.Kill();
                }
            }
        }

        [Fact]
        public void InitPlacesEveryEnemyOnACellFreeOfBlocks()
        {
            // A bare Program is used, not Game.New, because Init builds its own block and enemy
            // lists.
            Program p = new Program();
            // Init stops at the resources, which the test host does not embed; the maze and the
            // enemies are built by then.
            Assert.ThrowsAny<Exception>(() => Game.Call(p, "Init"));
            Assert.Equal(1500, p.Enemies.Count);
            // A block is drawn from -X - 1 to -X, and from Z to Z + 1.
            foreach (Enemy e in p.Enemies)
            {
                // The comparisons are strict, so an enemy exactly on a block's edge passes. For
                // example, a block at (3, -4) covers x from -4 to -3 and z from -4 to -3, so an
                // enemy at (-3.5, -3.5) would fail.
                Assert.DoesNotContain(p.Blocks, b => e.X > -b.X - 1 && e.X < -b.X && e.Z > b.Z && e.Z < b.Z + 1);
            }
        }

        [Fact]
        public void IntroShowsTitleThenInstructionsAndSpaceStartsPlay()
        {
            // Update takes elapsed seconds, so time adds up: the title is white at 1.0 s, (5, 70)
            // is black by 2.6 s, and the instructions' first cell is white by 3.1 s.
            Program p = Game.New(GameState.Intro);
            using (new Window())
            {
                Game.Call(p, "Update", 1.0f);
                Game.Call(p, "DrawEverything");
                Assert.True(Game.IsWhite(p.GetPixel(5, 70)));
                Assert.True(Game.Get<Boolean>(p, "hasDrawnByEltavel"));

                Game.Call(p, "Update", 1.6f);
                Game.Call(p, "DrawEverything");
                Assert.Equal(0xFF000000, p.GetPixel(5, 70));

                Game.Call(p, "Update", 0.5f);
                Game.Call(p, "DrawEverything");
                Assert.True(Game.IsWhite(p.GetPixel(15, 15)));
                // Time alone never leaves the intro.
                Assert.Equal(GameState.Intro, Game.Get<GameState>(p, "state"));

                // No Update runs between the key events, so the switch to GamePlay is made while
                // DrawEverything runs with Space held.
                Game.Player("keydown space");
                Game.Call(p, "DrawEverything");
                Game.Player("keyup space");
                Assert.Equal(GameState.GamePlay, Game.Get<GameState>(p, "state"));
            }
        }

        [Fact]
        public void GameplayViewDrawsWallEnemyCrosshairHeartsAndPostProcesses()
        {
            Program p = Game.New(GameState.GamePlay);
            // A block 1.5 ahead of the player and an enemy 1 ahead, a little to the right.
            p.Blocks.Add(new Block(p, 0, 2));
            Enemy enemy = new Enemy(p, -0.5f, 1.5f);
            p.Enemies.Add(enemy);
            Game.Call(p, "DrawEverything");

            Byte a, r, g, b;
            // Coordinates are in the game's 200 by 150 image, four window pixels to each. (99, 75)
            // is the crosshair beside the centre, (60, 75) is the wall left of it, (120, 100) is
            // the enemy below right, and (81, 147) is a heart on the bottom rows.
            Texture2D.ColorFromUint(out a, out r, out g, out b, p.GetPixel(99, 75));
            Assert.True(r > 200 && g > 200, "crosshair");
            Texture2D.ColorFromUint(out a, out r, out g, out b, p.GetPixel(60, 75));
            Assert.True(r > 80 && r < 140 && r == g, "wall, dimmed by its depth");
            Texture2D.ColorFromUint(out a, out r, out g, out b, p.GetPixel(120, 100));
            Assert.True(r > 0 && g == 0, "enemy");
            // The foreground buffer records which enemy owns each drawn pixel; the click test
            // relies on the same buffer at the crosshair.
            Assert.Same(enemy, p.GetForegroundBufferPixel(120, 100));
            Texture2D.ColorFromUint(out a, out r, out g, out b, p.GetPixel(81, 147));
            Assert.True(r > 0 && g == 0, "heart");

            // A hurt player sees everything red.
            Game.Set(p, "redness", 1.0f);
            Game.Call(p, "DrawEverything");
            Texture2D.ColorFromUint(out a, out r, out g, out b, p.GetPixel(99, 75));
            Assert.True(r > 200 && g == 0);
        }

        [Fact]
        public void HorizontalMouseTravelTurnsTheView()
        {
            Program p = Game.New(GameState.GamePlay);
            using (new Window())
            {
                // A zero-length first frame takes the cursor's starting position, so only the
                // later move is measured.
                Game.Call(p, "Update", 0.0f);
                Single before = p.Rotation;
                Game.Player("mousemove_relative -- 250 0");
                Game.Call(p, "Update", 0.0f);
                // 250 pixels of rightward travel lower Rotation by 0.5, a rate of 0.002 per pixel,
                // checked to two decimals.
                Assert.Equal(before - 0.5f, p.Rotation, 2);
            }
        }

        [Fact]
        public void WasdMovesRelativeToTheViewUntilABlockIsAhead()
        {
            Program p = Game.New(GameState.GamePlay);
            using (new Window())
            {
                // The first frame takes the view's turn from wherever the cursor is.
                Game.Call(p, "Update", 0.0f);
                // Forward is (-sin, cos) and right is (cos, sin). Holding W for 0.5 s moves the
                // player 0.5 forward, a speed of 1 unit per second, and D then adds the same 0.5
                // to the right.
                Single cos = (Single)Math.Cos(p.Rotation);
                Single sin = (Single)Math.Sin(p.Rotation);

                Game.Player("keydown w");
                Game.Call(p, "Update", 0.5f);
                Game.Player("keyup w");
                Assert.Equal(0.5f - 0.5f * sin, p.PlayerX, 3);
                Assert.Equal(0.5f + 0.5f * cos, p.PlayerZ, 3);

                Game.Player("keydown d");
                Game.Call(p, "Update", 0.5f);
                Game.Player("keyup d");
                Assert.Equal(0.5f - 0.5f * sin + 0.5f * cos, p.PlayerX, 3);
                Assert.Equal(0.5f + 0.5f * cos + 0.5f * sin, p.PlayerZ, 3);

                // The probe four steps ahead reaches a block: the step is dropped.
                Vector2 probe = p.PlayerPosition + new Vector2(-sin, cos) * 2.0f;
                p.Blocks.Add(new Block(p, (Int32)Math.Floor(probe.X), (Int32)Math.Floor(probe.Y)));
                Vector2 before = p.PlayerPosition;
                Game.Player("keydown w");
                Game.Call(p, "Update", 0.5f);
                Game.Player("keyup w");
                // The position must be exactly equal, so the whole step is dropped rather than
                // shortened to the block's edge.
                Assert.Equal(before, p.PlayerPosition);
            }
        }

        [Fact]
        public void ClickKillsTheEnemyUnderTheCrosshairOncePerPress()
        {
            // The grid from -50 to 49 on each axis holds 9,999 blocks. The one gap at (3, -4) is
            // the cell centred on (-3.5, -3.5), so a new enemy can go nowhere else.
            Program p = Game.New(GameState.GamePlay);
            // Every cell is a block but the one of an enemy at (-3.5, -3.5), where the
            // replacement must spawn.
            for (Int32 x = -50; x < 50; x++)
            {
                for (Int32 z = -50; z < 50; z++)
                {
                    if (x != 3 || z != -4)
                    {
                        p.Blocks.Add(new Block(p, x, z));
                    }
                }
            }
            // Writing the enemy into the foreground buffer at (100, 75), the crosshair cell, makes
            // the click hit it whatever the view shows.
            Enemy enemy = new Enemy(p, -0.5f, 2.5f);
            p.Enemies.Add(enemy);
            p.SetForegroundBufferPixel(100, 75, enemy);
            using (new Window())
            {
                Game.Player("mousedown 1");
                Game.Call(p, "Update", 0.01f);
                Assert.Equal(1, Game.Get<Int32>(p, "rectanglesKilled"));
                Assert.Equal(0.3f, Game.Get<Single>(p, "shotBrightness"));
                // The shot enemy is removed and exactly one enemy is spawned to replace it.
                Enemy replacement = Assert.Single(p.Enemies);
                Assert.Equal(-3.5f, replacement.X);
                Assert.Equal(-3.5f, replacement.Z);
                // The loop also passes when no pack is dropped; it only requires that any pack
                // sits where the enemy died.
                foreach (HealthPack pack in p.HealthPacks)
                {
                    Assert.Equal(enemy.X, pack.X);
                    Assert.Equal(enemy.Z, pack.Z);
                }

                // Holding the button does not fire again.
                p.SetForegroundBufferPixel(100, 75, replacement);
                Game.Call(p, "Update", 0.01f);
                Game.Player("mouseup 1");
                Assert.Equal(1, Game.Get<Int32>(p, "rectanglesKilled"));
            }
        }

        [Fact]
        public void AnEnemyInRangeChargesTwoSecondsThenShoots()
        {
            Program p = Game.New(GameState.GamePlay);
            // The enemy is updated directly without being added to Enemies. It stands 1 left and 2
            // ahead of the player at (0.5, 0.5), √5 ≈ 2.24 away.
            Enemy enemy = new Enemy(p, -0.5f, 2.5f);
            enemy.Update(1.0f);
            Assert.Equal(1.0f, p.PlayerHealth);
            // The total is 2.1 s, past the two-second charge. One shot costs 0.05 health (1.0 to
            // 0.95) and sets redness to 1.
            enemy.Update(1.1f);
            Assert.Equal(0.95f, p.PlayerHealth, 4);
            Assert.Equal(1.0f, Game.Get<Single>(p, "redness"));
            // It flickers after the shot, and is red again a second later.
            enemy.Update(0.01f);
            Assert.NotEqual(0xFFFF0000, enemy.GetPixel(0, 0));
            // 1.01 s after the shot, the top-left pixel is opaque red (0xFFFF0000) again.
            enemy.Update(1.0f);
            enemy.Update(0.01f);
            Assert.Equal(0xFFFF0000, enemy.GetPixel(0, 0));
        }

        [Fact]
        public void WalkingOntoABobbingPackHealsAndRemovesIt()
        {
            Program p = Game.New(GameState.GamePlay);
            p.PlayerHealth = 0.5f;
            // The near pack is 1 unit from the player and the far one about 14 away. Only the near
            // one is taken, healing 0.2, from 0.5 to 0.7.
            HealthPack far = new HealthPack(p, 10.5f, 10.5f);
            p.HealthPacks.Add(new HealthPack(p, -0.5f, 0.5f));
            p.HealthPacks.Add(far);
            using (new Window())
            {
                Game.Call(p, "Update", 1.0f);
            }
            Assert.Equal(0.7f, p.PlayerHealth, 4);
            Assert.Same(far, Assert.Single(p.HealthPacks));
            // After 1.0 s the far pack's height is cos(1.0) ≈ 0.540.
            Assert.Equal((Single)Math.Cos(1.0), far.Y, 4);
        }

        [Fact]
        public void DeathShowsTheKillsAndWritesANewHighscore()
        {
            Game.InNewDirectory(() =>
            {
                // The new directory holds a highscore of 2, so 3 kills beat it and the file is
                // rewritten as "3".
                File.WriteAllText("highscore", "2");
                Program p = Game.New(GameState.GamePlay);
                Game.Set(p, "rectanglesKilled", 3);
                p.PlayerHealth = 0.0f;
                using (new Window())
                {
                    // Health at 0 ends play on the next Update.
                    Game.Call(p, "Update", 0.01f);
                }
                Assert.Equal(GameState.EndScreen, Game.Get<GameState>(p, "state"));
                Game.Call(p, "DrawEverything");
                Assert.True(Game.IsWhite(p.GetPixel(15, 15)), "YOU KILLED");
                Assert.True(Game.IsWhite(p.GetPixel(15, 56)), "NEW HIGHSCORE");
                Assert.Equal("3", File.ReadAllText("highscore"));
            });
        }

        [Fact]
        public void EscEndsTheGameCleanly()
        {
            using (Process game = Game.Start())
            {
                Game.WaitForWindow();
                // Escape is held until the process exits or 30 s pass, then released so the key is
                // not left down on the display.
                Game.Run("xdotool", "keydown Escape");
                Boolean ended = game.WaitForExit(30000);
                Game.Run("xdotool", "keyup Escape");
                Assert.True(ended);
                Assert.Equal(0, game.ExitCode);
                // Nothing may reach standard error, such as an unhandled exception's trace written
                // while shutting down.
                Assert.Equal("", game.StandardError.ReadToEnd());
            }
        }
    }
}
