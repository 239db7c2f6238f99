/*
 * Makes a red, 0.5 by 0.9 billboard that reports itself as the foreground hit target. Each Update,
 * when the player is within 4 units, it builds up time and tries to shoot every 2 seconds. It only
 * shoots if CanShoot finds no block on the path. After a shot, it flickers for one second.
 */
using System;

namespace LudumDare26
{
	public class Enemy : BillBoardedSprite
	{
		float counter;
		readonly Program program;
		bool flickering;
		float flickerCounter;

		public Enemy (Program prog, float x, float z) : base (prog, x, 0, z, 0.5f, 0.9f, 1, 1)
		{
			program = prog;
			Clear (0xFFFF0000);
		}

		protected override Enemy ProvideEnemy ()
		{
			return this;
		}

		public bool CanShoot ()
		{
			float enemyX = X;
			float enemyZ = Z;
			// Player X is negated to match the sprite's X sign, as in Update's X + PlayerX.
			float enemyPX = -program.PlayerX;
			float enemyPZ = program.PlayerZ;

			float deltaX = enemyX - enemyPX;
			float deltaZ = enemyZ - enemyPZ;
			float deltaTestX = deltaX / 10f;
			float deltaTestZ = deltaZ / 10f;

			int testSteps = 10;
			// Samples 10 points from the enemy toward the player, i = 0 to 9, so the player's own
			// point is never tested.
			for (int i = 0; i < testSteps; i++) {
				float subX = deltaTestX * i;
				float subZ = deltaTestZ * i;
				float testX = enemyX - subX;
				float testZ = enemyZ - subZ;
				int intTestX = (int)Math.Ceiling (testX);
				int intTestZ = (int)Math.Floor (testZ);
				foreach (var block in program.Blocks) {
					if (block.X == -intTestX && block.Z == intTestZ) { return false; }
				}
			}

			return true;
		}

		public void Shoot ()
		{
			program.HurtPlayer ();
			program.PlayerHealth -= 0.05f;
			counter = 0;
			flickering = true;
			flickerCounter = 1;
		}

		public void Update (float time)
		{
			if (flickering) {
				flickerCounter -= time;
				// Channels come from flickerCounter*2550 mod 255, so the shade cycles quickly as
				// the counter falls.
				Clear (Texture2D.UintFromColor (0xFF, (byte)(flickerCounter * 10 * 255 % 255),
					(byte)(flickerCounter * 10 * 255 % 255),
					(byte)(flickerCounter * 10 * 255 % 255)));
				if (flickerCounter < 0) {
					flickering = false;
				}
			} else {
				Clear (0xFFFF0000);
			}
			float deltaX = X + program.PlayerX;
			float deltaZ = Z - program.PlayerZ;
			if (deltaX * deltaX + deltaZ * deltaZ < 16) {
				counter += time;
				if (counter > 2) {
					if (CanShoot ()) {
						Shoot ();
					}
					// Reset even when the shot is blocked, so the next try waits another 2
					// seconds.
					counter = 0;
				}
			}
		}
	}

}
