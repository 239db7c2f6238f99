/*
 * Checks the game's core rules with xUnit: block collision, enemy sight and shot charging, health
 * pickups, the heart bar, texture copying and text, colour packing and the high-score file. Each
 * test builds a fresh Program through Game.New in a chosen GameState and sets player fields
 * directly. It then drives one object's CollidesWith, CanShoot or Update, or calls a drawing
 * method by name through Game.Call, and reads the result from fields, pixels or the file.
 */
using System;
using System.IO;
using Pencil.Gaming.MathUtils;
using Xunit;

namespace LudumDare26.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void BlockCollisionProbeIsThePlayerPlusDeltaInTheCellGrownByATenth()
        {
            Program p = Game.New(GameState.GamePlay);
            Block block = new Block(p, 3, 7);
            // Cell (3,7) grown by a tenth spans 2.9 to 4.1 in x and 6.9 to 8.1 in y, so (2.95,
            // 8.05) falls inside. At x 2.85 the player is outside, and adding the delta (1,0)
            // moves the probe to 3.85, back inside.
            p.PlayerPosition = new Vector2(2.95f, 8.05f);
            Assert.True(block.CollidesWith(Vector2.Zero));
            p.PlayerPosition = new Vector2(2.85f, 7.5f);
            Assert.False(block.CollidesWith(Vector2.Zero));
            Assert.True(block.CollidesWith(new Vector2(1.0f, 0.0f)));
        }

        [Fact]
        public void EnemyLineOfSightIsCutOnlyByABlockBetween()
        {
            // Player and enemy in the negative quarter, where the block X is minus the ceiling.
            Program p = Game.New(GameState.GamePlay);
            p.PlayerX = 3.5f;
            p.PlayerZ = -3.5f;
            Enemy enemy = new Enemy(p, -3.5f, -0.5f);
            Assert.True(enemy.CanShoot());
            // The block at (2,-3) lies off the line between the two, so sight holds; the block at
            // (3,-2) lies on it and cuts it.
            p.Blocks.Add(new Block(p, 2, -3));
            Assert.True(enemy.CanShoot());
            p.Blocks.Add(new Block(p, 3, -2));
            Assert.False(enemy.CanShoot());
        }

        [Fact]
        public void EnemyChargesOnlyInRangeAndRestartsAfterABlockedShot()
        {
            Program p = Game.New(GameState.GamePlay);
            Enemy enemy = new Enemy(p, -0.5f, 5.0f);
            // These 2.1 seconds pass out of range and build no charge; otherwise the later 1.0
            // second update would already fire.
            enemy.Update(2.1f);
            p.PlayerZ = 2.0f;
            enemy.Update(1.0f);
            Assert.Equal(1.0f, p.PlayerHealth);

            p.Blocks.Add(new Block(p, 0, 3));
            // The charge reaches 2.1 seconds and the shot fires but is blocked, so no damage is
            // done and the charge restarts from zero.
            enemy.Update(1.1f);
            Assert.Equal(1.0f, p.PlayerHealth);
            p.Blocks.Clear();
            // After the restart, 1.0 second is not enough, but the next 1.1 (total 2.1) lands a
            // hit costing 0.05 health.
            enemy.Update(1.0f);
            Assert.Equal(1.0f, p.PlayerHealth);
            enemy.Update(1.1f);
            Assert.Equal(0.95f, p.PlayerHealth, 4);
        }

        [Fact]
        public void PickupHealsAtMostToFullAndAtFullHealthOnlyRemovesThePack()
        {
            Program p = Game.New(GameState.GamePlay);
            // 0.9 plus the pack's heal is capped at 1.0; a second pack at full health is removed
            // without changing health.
            p.PlayerHealth = 0.9f;
            HealthPack pack = new HealthPack(p, -0.5f, 0.5f);
            pack.Update(0.01f);
            Assert.Equal(1.0f, p.PlayerHealth);
            Assert.True(pack.ShouldBeRemoved);

            HealthPack another = new HealthPack(p, -0.5f, 0.5f);
            another.Update(0.01f);
            Assert.Equal(1.0f, p.PlayerHealth);
            Assert.True(another.ShouldBeRemoved);

            // At z 1.3 the pack is too far to be picked up, so it stays.
            HealthPack far = new HealthPack(p, -0.5f, 1.3f);
            far.Update(0.01f);
            Assert.False(far.ShouldBeRemoved);
        }

        [Fact]
        public void HeartsShowOneRedHeartPerTenthOfHealthAndGreyTheRest()
        {
            Program p = Game.New(GameState.GamePlay);
            p.PlayerHealth = 0.5f;
            Game.Call(p, "DrawHearts");
            // Hearts sit every 4 pixels from x 81 to 117. Health 0.5 gives five red ones (k = -5
            // to -1) and five grey ones, and column 4k+103 is the empty gap after each heart.
            for (Int32 k = -5; k < 5; k++)
            {
                UInt32 expected = k < 0 ? 0xFFFF0000 : 0xFF888888;
                Assert.Equal(expected, p.GetPixel(4 * k + 101, 147));
                Assert.Equal(expected, p.GetPixel(4 * k + 102, 148));
                Assert.Equal(0u, p.GetPixel(4 * k + 103, 147));
            }
        }

        [Fact]
        public void RegionCopyAndDrawStringPlaceGlyphsAtThePen()
        {
            Texture2D source = new Texture2D(4, 4);
            source.Fill((x, y) => (UInt32)(10 * x + y));
            Texture2D target = new Texture2D(8, 8);
            // The rectangle (1,2,2,1) copies source pixels (1,2) and (2,2), values 12 and 22, to
            // (5,6) and (6,6). Nothing lands past its width or height.
            source.DrawTo(target, new Vector2i(5, 6), new Rectanglei(1, 2, 2, 1));
            Assert.Equal(12u, target.GetPixel(5, 6));
            Assert.Equal(22u, target.GetPixel(6, 6));
            Assert.Equal(0u, target.GetPixel(7, 6));
            Assert.Equal(0u, target.GetPixel(5, 7));

            // A glyph is 11 by 14; a space only moves the pen on by 11.
            Program p = Game.New(GameState.Intro);
            Game.Call(p, "DrawString", "A B", new Vector2i(10, 10));
            // "A" covers x 10 to 20 and y 10 to 23; the space leaves x 21 to 31 blank, and "B"
            // starts at 32 and ends at 42.
            Assert.True(Game.IsWhite(p.GetPixel(20, 23)));
            Assert.Equal(0u, p.GetPixel(21, 10));
            Assert.Equal(0u, p.GetPixel(10, 24));
            Assert.Equal(0u, p.GetPixel(31, 10));
            Assert.True(Game.IsWhite(p.GetPixel(32, 10)));
            Assert.Equal(0u, p.GetPixel(43, 10));
        }

        [Fact]
        public void ColorsPackAsArgb()
        {
            Byte a, r, g, b;
            Texture2D.ColorFromUint(out a, out r, out g, out b, 0xFF112233);
            Assert.Equal(new Byte[] { 0xFF, 0x11, 0x22, 0x33 }, new[] { a, r, g, b });
            Assert.Equal(0x80A0B0C0u, Texture2D.UintFromColor(0x80, 0xA0, 0xB0, 0xC0));
        }

        [Fact]
        public void EndScreenRewritesTheHighscoreOnATieButNotBelowIt()
        {
            // The high-score file is read and written by the relative name "highscore", so each
            // run needs its own working directory.
            Game.InNewDirectory(() =>
            {
                // "03" reads as 3, so a rewrite shows as "3".
                File.WriteAllText("highscore", "03");
                Program tie = Game.New(GameState.EndScreen);
                Game.Set(tie, "rectanglesKilled", 3);
                Game.Call(tie, "DrawEverything");
                Assert.Equal("3", File.ReadAllText("highscore"));
                // A tie gets the new-record mark at (15,56); a lower score leaves that pixel
                // empty.
                Assert.True(Game.IsWhite(tie.GetPixel(15, 56)));

                File.WriteAllText("highscore", "5");
                Program below = Game.New(GameState.EndScreen);
                Game.Set(below, "rectanglesKilled", 3);
                Game.Call(below, "DrawEverything");
                Assert.Equal("5", File.ReadAllText("highscore"));
                Assert.Equal(0u, below.GetPixel(15, 56));
            });
        }
    }
}
