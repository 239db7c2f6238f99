using System;
using Pencil.Gaming.MathUtils;

namespace LudumDare26
{
    /// <summary>
    /// Represents a wall in a Doom-type game.
    /// </summary>
    public class Wall : Texture2D
    {
        /// <summary>
        /// Reference to the game.
        /// </summary>
        private readonly Program program;

        /// <summary>
        /// The wall's X position.
        /// </summary>
        private Int32 x;

        /// <summary>
        /// The wall's Z position.
        /// </summary>
        private Int32 z;

        /// <summary>
        /// If true, this wall extends along the X axis. Otherwise, the wall
        /// extends along the Z axis.
        /// </summary>
        private Boolean alongX;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="Wall"/> class.
        /// Must specify the x and z coordinates of the corner
        /// and the axis the wall extends along.
        /// </summary>
        /// <param name="p">The game's instance.</param>
        /// <param name="x">The block's x coordinate.</param>
        /// <param name="z">The block's z coordinate.</param>
        /// <param name="alongX">If set to <c>true</c> the wall extends along x axis. Otherwise along z.</param>
        public Wall(Program p, Int32 x, Int32 z, Boolean alongX) : base(32, 32)
        {
            this.program = p;
            this.x = x;
            this.z = z;
            this.alongX = alongX;
            this.Clear(0xFFFFFFFF);
        }

        /// <summary>
        /// Draws the wall at a position that is rotated.
        /// </summary>
        /// <param name="xWall">X wall coordinate.</param>
        /// <param name="zWall">The z coordinate of the wall.</param>
        /// <param name="rot">The player's rotation.</param>
        private void DrawWallRotated(Single xWall, Single zWall, Single rot)
        {
            Single cosRot = (Single)Math.Cos(rot);
            Single sinRot = (Single)Math.Sin(rot);
            Single cosPlayer = (Single)Math.Cos(program.Rotation);
            Single sinPlayer = (Single)Math.Sin(program.Rotation);

            // The wall corner is moved into player-relative space and then rotated by the player's
            // rotation. After this, positive zWall points forward from the camera.
            xWall += program.PlayerX;
            zWall -= program.PlayerZ;
            Single oldZ = zWall;
            Single oldX = xWall;
            xWall = cosPlayer * xWall - sinPlayer * zWall;
            zWall = cosPlayer * oldZ + sinPlayer * oldX;
            
            // Walls are drawn only within 4 units of the player (16 is 4 squared) and only when in
            // front of the player (non-negative view Z). Anything else is culled.
            if (xWall * xWall + zWall * zWall < 16.0f && zWall >= 0)
            {
                Vector2 wallPos = new Vector2(xWall, zWall);
                // The far end is one unit from the corner, in the direction given by rot. The
                // caller picks that direction from the wall's axis.
                Vector2 wallEndPos = wallPos + new Vector2(-cosRot, sinRot);

                Single originTopY = Math3D.GetScreenTopY(wallPos.Y);
                Single originBottomY = Math3D.GetScreenBottomY(wallPos.Y);
                Single otherTopY = Math3D.GetScreenTopY(wallEndPos.Y);
                // Three screen points are built: the corner's top, the corner's bottom at the same
                // column, and the far end's top. The far end's bottom is inferred in
                // ConnectPoints3D by mirroring the top edge's slope.
                Vector2i originTop = new Vector2i((Int32)Math3D.GetScreenX(wallPos.X, originTopY), (Int32)originTopY);

                Vector2i originBottom = new Vector2i(originTop.X, (Int32)originBottomY);

                Vector2i otherTop = new Vector2i((Int32)Math3D.GetScreenX(wallEndPos.X, otherTopY), (Int32)otherTopY);

                ConnectPoints3D(originTop, originBottom, otherTop);
            }
        }

        /// <summary>
        /// Renders a 3D-triangle that's face is in the 3D render.
        /// </summary>
        /// <param name="pOriginTop">First point's position.</param>
        /// <param name="pOriginBottom">Second point's position.</param>
        /// <param name="pOtherTop">Third point's position.</param>
        private void ConnectPoints3D(Vector2i pOriginTop, Vector2i pOriginBottom, Vector2i pOtherTop)
        {
            // The slope of the top edge in screen pixels per column. The bottom edge is assumed to
            // run with the opposite slope, so the wall is symmetric about the horizon.
            Single slope = (Single)(pOtherTop.Y - pOriginTop.Y) / (pOtherTop.X - pOriginTop.X);
            Int32 xMin = Math.Min(pOriginTop.X, pOtherTop.X);
            Int32 xMax = Math.Max(pOriginTop.X, pOtherTop.X);

            Int32 yMin;
            Int32 yMax;
            
            if (slope >= 0)
            {
                yMin = pOriginTop.Y;
                yMax = pOriginBottom.Y;
            }
            else
            {
                yMin = pOtherTop.Y;
                yMax = (Int32)(pOriginBottom.Y - slope * (pOtherTop.X - pOriginTop.X));
            }

            // When the corner's top is lower on screen than the far end's top, the choice of
            // starting row and bottom row is swapped relative to the branch above.
            if (pOriginTop.Y > pOtherTop.Y)
            {
                if (slope < 0)
                {
                    yMin = pOriginTop.Y;
                    yMax = pOriginBottom.Y;
                }
                else
                {
                    yMin = pOtherTop.Y;
                    yMax = (Int32)(pOriginBottom.Y - slope * (pOtherTop.X - pOriginTop.X));
                }
            }
            for (Int32 x = xMin; x <= xMax; x++)
            {
                // Columns and rows outside the 200x150 frame are skipped. SetPixel and the buffer
                // setters do no clipping of their own.
                if (x < 0 || x >= Program.PixelWidth)
                {
                    continue;
                }

                Int32 xo = x - xMin;
                for (Int32 y = (Int32)(yMin + slope * xo); y <= yMax - slope * xo; y++)
                {
                    if (y < 0 || y >= Program.PixelHeight)
                    {
                        continue;
                    }

                    // Depth for this column comes from how far its top edge is above the horizon
                    // row (75). A top edge at row 0 gives 75 / -75 = -1, and the magnitude is used
                    // as depth.
                    Single distance = (Program.PixelHeight / 2) / (yMin + slope * xo - (Program.PixelHeight / 2));
                    // When the column's bottom runs past the bottom of the frame, depth is forced
                    // to 1, the nearest value the floor uses.
                    if (yMax - slope * xo > Program.PixelHeight - 1)
                    {
                        distance = 1.0f;
                    }

                    // Smaller depth is nearer. The pixel is written only if it beats what the
                    // floor, other walls or enemies have already stored.
                    if (Math.Abs(distance) < program.GetZBufferPixel(x, y))
                    {
                        this.program.SetPixel(x, y, 0xFFFFFFFF);
                        this.program.SetZBufferPixel(x, y, Math.Abs(distance));
                        // Clearing the enemy entry makes a wall in front of an enemy stop shots at
                        // that pixel.
                        this.program.SetForegroundBufferPixel(x, y, null);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the wall.
        /// </summary>
        public void Draw()
        {
            // The x coordinate is negated when drawing. Enemy placement matches this by testing
            // the block at -Floor(X) - 1.
            if (alongX)
            {
                DrawWallRotated(-x, z, -program.Rotation);
            }
            else
            {
                // Walls along Z use a direction a quarter turn from walls along X.
                DrawWallRotated(-x, z, (Single)Math.PI / 2 - program.Rotation);
            }
        }
    }
}
