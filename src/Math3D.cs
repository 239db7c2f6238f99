/*
 * Projects player-relative depth and x onto screen rows and columns around the screen's centre.
 */
using System;

namespace LudumDare26
{
	public static class Math3D
	{
		public static float GetScreenBottomY (float z)
		{
			return (int)(75f / z + Program.PixelHeight / 2f);
		}

		public static float GetScreenTopY (float z)
		{
			// Mirrors GetScreenBottomY about the middle row 75.
			return (int)(-(GetScreenBottomY (z) - Program.PixelHeight / 2f) + Program.PixelHeight / 2f);
		}

		public static float GetScreenX (float x, float screenY)
		{
			// The distance of screenY from the middle row stands in for depth, so nearer rows
			// widen x.
			float tempZ = -Math.Abs (screenY - Program.PixelHeight / 2f);
			return 2 * tempZ * x + Program.PixelWidth / 2f;
		}
	}
}
