// Replacement for Pencil.Gaming's small math types, written for this game: only the members it uses.
using System;

namespace Pencil.Gaming.MathUtils
{
    /// <summary>
    /// Only the members this game uses are defined; Pencil.Gaming's Vector2 also has members such
    /// as Length and Dot, which are missing here.
    /// </summary>
    public struct Vector2
    {
        public static readonly Vector2 Zero = new Vector2(0, 0);

        public Single X;
        public Single Y;

        public Vector2(Single x, Single y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Scales this vector to length 1.
        /// </summary>
        public void Normalize()
        {
            Single length = (Single)Math.Sqrt(X * X + Y * Y);
            X /= length;
            Y /= length;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b)
        {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }

        public static Vector2 operator *(Vector2 v, Single scale)
        {
            return new Vector2(v.X * scale, v.Y * scale);
        }

        public static Boolean operator ==(Vector2 a, Vector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static Boolean operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }

        public override Boolean Equals(Object obj)
        {
            return obj is Vector2 && this == (Vector2)obj;
        }

        public override Int32 GetHashCode()
        {
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }
    }

    public struct Vector2i
    {
        public Int32 X;
        public Int32 Y;

        public Vector2i(Int32 x, Int32 y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Rectanglei
    {
        public Int32 X;
        public Int32 Y;
        public Int32 Width;
        public Int32 Height;

        public Rectanglei(Int32 x, Int32 y, Int32 width, Int32 height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Int32 Left { get { return X; } }

        public Int32 Right { get { return X + Width; } }

        public Int32 Top { get { return Y; } }

        public Int32 Bottom { get { return Y + Height; } }
    }

    public struct Rectangle
    {
        public Single X;
        public Single Y;
        public Single Width;
        public Single Height;

        public Rectangle(Single x, Single y, Single width, Single height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// Whether the point lies inside the rectangle or on its edge.
        /// </summary>
        public Boolean IsVectorEnclosedBy(Vector2 v)
        {
            return v.X >= X && v.X <= X + Width && v.Y >= Y && v.Y <= Y + Height;
        }
    }
}
