/*
 * Draws a camera-facing textured rectangle into the program's pixel, depth and foreground buffers.
 * Draw moves the sprite into player-relative space, rotates it by the program's rotation, culls
 * it, and projects it with Math3D. Each pixel is written only if it passes the z-buffer test, and
 * ProvideEnemy chooses what the foreground buffer records.
 */
using System;

namespace LudumDare26
{
	public class BillBoardedSprite : Texture2D
	{
		readonly Program program;

		public float X { get; protected set; }
		public float Z { get; protected set; }
		public float Y { get; protected set; }
		public float GameWidth { get; private set; }
		public float GameHeight { get; private set; }
		/// <summary>
		/// Set by Draw: true only if at least one pixel passed the depth test on the last call.
		/// </summary>
		public bool IsExposed { get; private set; }

		public BillBoardedSprite (Program prog, float x, float y, float z, float gameWidth, float gameHeight, int width, int height) : base (width, height)
		{
			program = prog;
			X = x;
			Z = z;
			Y = y;
			GameWidth = gameWidth;
			GameHeight = gameHeight;
		}

		protected virtual Enemy ProvideEnemy()
		{
			return null;
		}

		public void Draw()
		{
			float rotationAngle = program.Rotation;

			float cos = (float)Math.Cos (rotationAngle);
			float sin = (float)Math.Sin (rotationAngle);
			float x = X + program.PlayerX - GameWidth / 2;
			float z = Z - program.PlayerZ ;
			float x2 = x * cos - z * sin;
			float z2 = z * cos + x * sin;
			x2 += GameWidth / 2;

			// Culls sprites behind the viewer or 4 or more units away (squared distance 16).
			if (z2 >= 0 && x2 * x2 + z2 * z2 < 16) {

				float screenY = Math3D.GetScreenBottomY ( z2);
				float middle = Math.Abs (screenY - Program.PixelHeight / 2);
				// Height scales with the bottom edge's distance from the middle row: 30 rows with
				// GameHeight 0.9 puts the top 54 rows higher.
				float screenY1 = screenY - GameHeight * 2 * middle;


				float screenX1 = Math3D.GetScreenX (x2, screenY);
				float screenX2 = Math3D.GetScreenX (x2 - GameWidth, screenY);

				if (screenX1 > screenX2) {
					float tmp = screenX1;
					screenX1 = screenX2;
					screenX2 = tmp;
				}
					
				// Stays 1 when the bottom edge is off-screen; otherwise it grows as that edge
				// nears the middle row.
				float depthSquared = 1;

				if (screenY < Program.PixelHeight) {
					depthSquared = Program.PixelHeight / 2f / middle;
				}

				IsExposed = false;

				for (int scrX = (int)screenX1; scrX < (int)screenX2; scrX++) {
					if (scrX >= 0 && scrX < Program.PixelWidth) {
						for (int scrY = (int)screenY1; scrY < (int)screenY; scrY++) {
							if (scrY >= 0 && scrY < Program.PixelHeight &&
							    Math.Abs (depthSquared) < program.GetZBufferPixel (scrX, scrY)) {

								float fractionX = Math.Abs ((scrX - screenX1) / (screenX2 - screenX1));
								float fractionY = Math.Abs ((scrY - screenY1) / (screenY - screenY1));

								int textureX = (int)(fractionX * Width);
								int textureY = (int)(fractionY * Height);
								uint color = GetPixel (textureX, textureY);

								program.SetPixel (scrX, scrY, color);
								program.SetZBufferPixel (scrX, scrY, Math.Abs (depthSquared));
								program.SetForegroundBufferPixel (scrX, scrY, ProvideEnemy ());
								IsExposed = true;
							}
						}
					}
				}
			}
		}
	}
}
