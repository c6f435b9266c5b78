using System;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
	/// <summary>
	/// A value picked on a bar (or, for a 0..1 choice, a checkbox), drawn with the renderer's
	/// slider sprites. The value runs from iMinValue to iMaxValue in steps of iGranularity, and 0
	/// always means "off". Update lets the mouse drag the marker; ChangeValue steps it from the
	/// keyboard.
	/// </summary>
	public class ui_slider
	{
		public Rectangle rectPosition;
		public int iMinValue;
		public int iMaxValue;
		public int iGranularity;
		public int iValue;
		public bool bCheckbox;
		public bool bLocked;

		public ui_slider(Rectangle position, int iMin, int iMax, int iGran, int iStartValue, bool bIsCheckbox)
		{
			rectPosition = position;
			iMinValue = iMin;
			iMaxValue = Math.Max(iMin, iMax);
			iGranularity = Math.Max(1, iGran);
			bCheckbox = bIsCheckbox;
			SetValue(iStartValue);
		}

		public void SetValue(int iNewValue)
		{
			if (iNewValue <= 0 && iMinValue <= 0)
			{
				iValue = Math.Max(0, iMinValue);
				return;
			}
			if (bCheckbox)
			{
				iValue = iNewValue > 0 ? Math.Max(1, iMaxValue) : 0;
				return;
			}
			int iClamped = (int)MathHelper.Clamp(iNewValue, iMinValue, iMaxValue);
			// Snap onto the steps counted from the bottom of the range.
			iValue = iMinValue + ((iClamped - iMinValue) / iGranularity) * iGranularity;
		}

		/// <summary>
		/// Moves the value by whole steps; a checkbox flips.
		/// </summary>
		public void ChangeValue(int iSteps)
		{
			if (bLocked || iSteps == 0)
			{
				return;
			}
			if (bCheckbox)
			{
				SetValue(iValue > 0 ? 0 : 1);
				return;
			}
			SetValue(iValue + iSteps * iGranularity);
		}

		/// <summary>
		/// While a mouse button is held over the bar the marker follows the mouse; a click on a
		/// checkbox flips it.
		/// </summary>
		public void Update()
		{
			dmInput input = dmUtilities.theGame.theInput;
			if (bLocked || input.IsMouseHidden() || !input.MouseButtonsAreDown())
			{
				bMouseWasDown = false;
				return;
			}
			Point mouse = new Point((int)input.vMousePosition.X, (int)input.vMousePosition.Y);
			if (!rectPosition.Contains(mouse))
			{
				bMouseWasDown = true;
				return;
			}
			if (bCheckbox)
			{
				if (!bMouseWasDown)
				{
					ChangeValue(1);
				}
				bMouseWasDown = true;
				return;
			}
			bMouseWasDown = true;
			float fAlong = MathHelper.Clamp((mouse.X - rectPosition.X) / (float)Math.Max(1, rectPosition.Width), 0.0f, 1.0f);
			SetValue(iMinValue + (int)Math.Round(fAlong * (iMaxValue - iMinValue) / iGranularity) * iGranularity);
		}

		bool bMouseWasDown;

		public void Draw(wg2DRenderer tr)
		{
			if (bCheckbox)
			{
				dmSprite box = bLocked ? tr.slider_checkbox_locked : (iValue > 0 ? tr.slider_checkbox_yes : tr.slider_checkbox_no);
				tr.DrawSpriteToScreenCoordinates(box, rectPosition.X, rectPosition.Y, box.Width, box.Height, false);
				return;
			}

			int iCapWidth = tr.slider_leftCap.Width;
			int iBarHeight = tr.slider_base.Height;
			int iBaseWidth = Math.Max(0, rectPosition.Width - iCapWidth * 2);
			tr.DrawSpriteToScreenCoordinates(tr.slider_leftCap, rectPosition.X, rectPosition.Y, iCapWidth, iBarHeight, false);
			tr.DrawSpriteToScreenCoordinates(tr.slider_base, rectPosition.X + iCapWidth, rectPosition.Y, iBaseWidth, iBarHeight, false);
			tr.DrawSpriteToScreenCoordinates(tr.slider_rightCap, rectPosition.X + iCapWidth + iBaseWidth, rectPosition.Y, iCapWidth, iBarHeight, false);

			float fAlong = iMaxValue > iMinValue ? (float)(Math.Max(iValue, iMinValue) - iMinValue) / (iMaxValue - iMinValue) : 0.0f;
			if (iValue == 0)
			{
				fAlong = 0.0f;
			}
			int iMarkerX = rectPosition.X + (int)(fAlong * (rectPosition.Width - tr.slider_marker.Width));
			tr.DrawSpriteToScreenCoordinates(tr.slider_marker, iMarkerX, rectPosition.Y, tr.slider_marker.Width, tr.slider_marker.Height, false);
		}
	}
}
