/*
 * Makes a bobbing 7x7 grey pickup with a black border and a red plus. Update counts whether the
 * player is close enough.
 */
using System;

namespace LudumDare26
{
	public class HealthPack : BillBoardedSprite
	{
		readonly Program program;
		float totalTime;

		public HealthPack (Program prog, float x, float z) : base (prog, x, 0, z, 0.3f, 0.3f, 7, 7)
		{
			program = prog;

			Clear (0xFF888888);
			for (int i = 0; i < Width; i++) {
				SetPixel (i, 0, 0xFF000000);
				SetPixel (i, Height - 1, 0xFF000000);
				SetPixel (0, i, 0xFF000000);
				SetPixel (Width - 1, i, 0xFF000000);
			}
			SetPixel (3, 3, 0xFFFF0000);
			SetPixel (2, 3, 0xFFFF0000);
			SetPixel (3, 2, 0xFFFF0000);
			SetPixel (4, 3, 0xFFFF0000);
			SetPixel (3, 4, 0xFFFF0000);
		}

		public bool ShouldBeRemoved { get; private set; }

		public void Update (float time)
		{
			totalTime += time;
			Y = (float)Math.Cos (totalTime);
			float deltaX = program.PlayerX + X;
			float deltaZ = program.PlayerZ - Z;
			// Within about 0.71 units it is marked for removal. It heals 0.2, capped at 1, only
			// when health is below 1.
			if (deltaX * deltaX + deltaZ * deltaZ < 0.5f) {
				ShouldBeRemoved = true;
				if (program.PlayerHealth < 1) {
					program.HealthPackSound.Play ();
					program.PlayerHealth += 0.2f;
					program.PlayerHealth = Math.Min (program.PlayerHealth, 1f);
				}
			}
		}
	}
}
