using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// The arrow beside the hero that shows which way the gamepad's left stick points. Input sets
	/// direction (stick space, Y up) each frame and shows it only while the stick is off centre.
	/// </summary>
	public class dmGamepadAnalogArrow
	{
		public dmSprite mySprite;
		public bool bDoDisplay;
		public Vector2 direction;

		// How far from the hero's centre the arrow sits, in tiles.
		const float kDistanceFromCenter = 0.75f;

		/// <summary>
		/// vWorldCenter is the hero's centre in world tiles. Draws into the world sprite batch.
		/// </summary>
		public void Draw(wg2DRenderer theRenderer, Vector2 vWorldCenter)
		{
			if (!bDoDisplay || direction == Vector2.Zero || mySprite.Name == null)
			{
				return;
			}

			// Stick Y points up, world Y points down.
			Vector2 vScreenDir = new Vector2(direction.X, -direction.Y);
			vScreenDir.Normalize();
			float fRotation = (float)Math.Atan2(vScreenDir.Y, vScreenDir.X);

			Vector2 vArrowCenter = vWorldCenter + vScreenDir * kDistanceFromCenter;
			// DrawEffectInWorld takes the top left corner, so step back half the sprite.
			float fLeft = vArrowCenter.X - mySprite.Width / 2 / 64.0f;
			float fTop = vArrowCenter.Y - mySprite.Height / 2 / 64.0f;

			theRenderer.DrawEffectInWorld(mySprite, fLeft, fTop, mySprite.Width, mySprite.Height, fRotation, Color.White, 0, false, true);
		}
	}
}
