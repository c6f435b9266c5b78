using System;
using System.Collections.Generic;

namespace DungeonMans
{
	/// <summary>
	/// The actions bound to one key under one exact set of modifiers (Shift, Ctrl, Alt). A key can
	/// hold several of these, one per modifier set. When multiModifiersOK is set the binding fires
	/// whatever modifiers are held.
	/// </summary>
	public class KeyBinding
	{
		public bool bShifted;
		public bool bControl;
		public bool bAlt;
		public bool multiModifiersOK;
		public List<ActionButton> BoundActions;

		public KeyBinding(bool bRequiresShift, bool bRequiresCtrl, bool bRequiresAlt)
		{
			bShifted = bRequiresShift;
			bControl = bRequiresCtrl;
			bAlt = bRequiresAlt;
			multiModifiersOK = false;
			BoundActions = new List<ActionButton>();
		}
	}
}
