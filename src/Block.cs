using System;
using Pencil.Gaming.MathUtils;

namespace LudumDare26
{
    /// <summary>
    /// A one-unit cell of the maze made of four walls. Its X and Z are the integer corner of the
    /// cell, and the cell covers X..X+1 by Z..Z+1.
    /// </summary>
    public class Block
    {
        private Wall wall0;
        private Wall wall1;
        private Wall wall2;
        private Wall wall3;
        private Program program;

        public Block(Program p, Int32 x, Int32 z)
        {
            // The two walls along X sit at z and z+1. The two along Z sit at x and x+1. Together
            // they close the cell on all four sides.
            wall0 = new Wall(p, x, z, true);
            wall1 = new Wall(p, x, z + 1, true);
            wall2 = new Wall(p, x + 1, z, false);
            wall3 = new Wall(p, x, z, false);
            this.program = p;
            X = x;
            Z = z;
        }

        /// <summary>
        /// Gets the X coordinate of the block.
        /// </summary>
        /// <value>The x coordinate.</value>
        public Int32 X
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the Z coordinate of the block.
        /// </summary>
        /// <value>The z coordinate.</value>
        public Int32 Z
        {
            get;
            private set;
        }

        /// <summary>
        /// Draws the block's walls.
        /// </summary>
        public void Draw()
        {
            wall0.Draw();
            wall1.Draw();
            wall2.Draw();
            wall3.Draw();
        }

        /// <summary>
        /// Determines whether the structure is colliding with a delta.
        /// </summary>
        /// <param name="delta">Amount the player wants to move.</param>
        public Boolean CollidesWith(Vector2 delta)
        {
            // The cell's rectangle is grown by 0.1 on every side, so the player stops a little
            // short of the face. For example, a block at (3, 7) blocks points from (2.9, 6.9) to
            // (4.1, 8.1).
            Rectangle r = new Rectangle(X - 0.1f, Z - 0.1f, 1.2f, 1.2f);
            // Only the single point at player position + delta is tested. The caller passes a
            // delta already scaled by ClipDistance, so the probe is ahead of the real step.
            return r.IsVectorEnclosedBy(program.PlayerPosition + delta);
        }
    }
}
