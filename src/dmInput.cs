/*
 * Turns raw keyboard, mouse and gamepad state into ActionButton requests for the game, and tracks
 * the mouse cursor's icon, drag state and hovered UI frame. InitKeybinds must run first, because
 * it loads the keybinds file into ActionKeyBindsMapping and creates the button-tracking objects
 * that the update code dereferences. Update then clears ExecutedActions and computes the modifier
 * flags. It calls UpdateMouseInformation and UpdateGamepadInformation, which append their own
 * actions and can remove numpad keys from PressedKeys, and last derives newly pressed and
 * auto-repeated keys and appends their bound actions. Current and previous snapshots held in
 * fields give edge detection, and timer fields throttle stick movement and mouse icon changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace DungeonMans
{
    /// <summary>
    /// Holds all input state as fields shared between the update methods and the public query and
    /// setter methods called by UI and game code.
    /// </summary>
    public class dmInput
    {
        /// <summary>
        /// Numpad digit keys mapped to grid directions with +Y as up, e.g. NumPad9 gives (1, 1);
        /// diagonals are not normalized. Filled in InitKeybinds and read by the Q-motion check,
        /// which puts the vector in place of the left stick.
        /// </summary>
        public Dictionary<Keys, Microsoft.Xna.Framework.Vector2> numpadToVectorMap;

        /// <summary>
        /// Each current/previous pair is compared to find transitions: a button counts as newly
        /// pressed only when it is down in current and up in previous.
        /// </summary>
        KeyboardState currentKeyState;
        KeyboardState previousKeyState;

        /// <summary>
        /// previousMouseState is updated only at the end of UpdateMouseInformation, so the early
        /// returns there leave it holding the last fully processed frame.
        /// </summary>
        MouseState currentMouseState;
        MouseState previousMouseState;

        /// <summary>
        /// previousGamepadState takes the old current value at the start of
        /// UpdateGamepadInformation, just before the new state is read.
        /// </summary>
        GamePadState currentGamepadState;
        GamePadState previousGamepadState;

        /// <summary>
        /// Per key, a list with one KeyBinding per distinct Shift/Ctrl/Alt combination;
        /// AddActionKeybind keeps that one-per-combination rule, and each binding carries its own
        /// list of actions.
        /// </summary>
        public Dictionary<Keys, List<KeyBinding>> ActionKeyBindsMapping = new Dictionary<Keys, List<KeyBinding>>();

        /// <summary>
        /// KeyPressedList gets keys that went down this frame plus keys whose auto-repeat timer ran
        /// out, so a held key reappears periodically; binding lookup and GetSingleCharacter both
        /// read it.
        /// </summary>
        public List<Keys> KeyPressedList = new List<Keys>();
        public List<Keys> KeyReleasedList = new List<Keys>();
        /// <summary>
        /// Milliseconds left until each held key's next repeat; an entry is added on press with the
        /// initial delay and removed on release.
        /// </summary>
        public Dictionary<Keys, double> KeyRepeatTable = new Dictionary<Keys, double>();
        /// <summary>
        /// Rebuilt by Update: cleared after the key snapshot, then filled by the mouse handler, the
        /// gamepad handler and key bindings, in that order. Key bindings skip actions already
        /// present; the mouse and gamepad handlers add without checking.
        /// </summary>
        public List<ActionButton> ExecutedActions = new List<ActionButton>();

        /// <summary>
        /// This class only ever clears this queue: on stick movement, in ClearQueuedMovement, and
        /// in BeginHeroTurn after a forced clear.
        /// </summary>
        public Queue<ActionButton> MovementQueue = new Queue<ActionButton>();

        /// <summary>
        /// Actions for the wheel and the extra mouse buttons, set only by keybinds-file lines whose
        /// key part is mwheel_up, mwheel_down, mouse3, mouse4 or mouse5. A later line for the same
        /// specifier overwrites an earlier one, and modifiers written on these lines have no
        /// effect. If unbound, a field keeps ActionButton's default value, which is still added
        /// when that input occurs.
        /// </summary>
        private ActionButton action_mwheel_up;
        private ActionButton action_mwheel_down;
        private ActionButton action_mouse3;
        private ActionButton action_mouse4;
        private ActionButton action_mouse5;

        #region MOUSEDECLARE
        /// <summary>
        /// Sprite drawn as the cursor. SetMouseIconState points it at the "ui_mouse" sheet and
        /// selects a cell; drag mode swaps in the dragged thing's own sprite instead.
        /// </summary>
        public dmSprite mouseSprite;

        /// <summary>
        /// Pixel offsets of cursor cells in the mouse sheet, all on a 16-pixel grid from 0 to 48 on
        /// each axis; SetMouseIconState copies the chosen one into mouseSprite.xLoc and yLoc.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 mouseicon_spell = new Microsoft.Xna.Framework.Vector2(0, 0);
        private Microsoft.Xna.Framework.Vector2 mouseicon_ranged = new Microsoft.Xna.Framework.Vector2(16, 0);
        private Microsoft.Xna.Framework.Vector2 mouseicon_look = new Microsoft.Xna.Framework.Vector2(32, 0);
        private Microsoft.Xna.Framework.Vector2 mouseicon_melee = new Microsoft.Xna.Framework.Vector2(0, 16);
        private Microsoft.Xna.Framework.Vector2 mouseicon_onestep = new Microsoft.Xna.Framework.Vector2(16, 16);
        private Microsoft.Xna.Framework.Vector2 mouseicon_move = new Microsoft.Xna.Framework.Vector2(32, 16);
        private Microsoft.Xna.Framework.Vector2 mouseicon_jibba = new Microsoft.Xna.Framework.Vector2(48, 0);
        private Microsoft.Xna.Framework.Vector2 mouseicon_wait = new Microsoft.Xna.Framework.Vector2(48, 16);
        private Microsoft.Xna.Framework.Vector2 mouseicon_hand = new Microsoft.Xna.Framework.Vector2(16, 32);
        private Microsoft.Xna.Framework.Vector2 mouseicon_entergateway = new Microsoft.Xna.Framework.Vector2(0, 32);
        private Microsoft.Xna.Framework.Vector2 mouseicon_uipointer = new Microsoft.Xna.Framework.Vector2(16, 32);
        private Microsoft.Xna.Framework.Vector2 mouseicon_id = new Microsoft.Xna.Framework.Vector2(32, 32);
        private Microsoft.Xna.Framework.Vector2 mouseicon_id_blocked = new Microsoft.Xna.Framework.Vector2(48, 32);
        private Microsoft.Xna.Framework.Vector2 mouseicon_editor_tiles = new Microsoft.Xna.Framework.Vector2(0, 48);
        private Microsoft.Xna.Framework.Vector2 mouseicon_editor_object = new Microsoft.Xna.Framework.Vector2(16, 48);
        private Microsoft.Xna.Framework.Vector2 mouseicon_swap_position = new Microsoft.Xna.Framework.Vector2(32, 48);
        private Microsoft.Xna.Framework.Vector2 mouseicon_shop = new Microsoft.Xna.Framework.Vector2(48, 48);


        /// <summary>
        /// State whose cell was last applied to the cursor, while lastMouseActionState records
        /// requests even when drag mode stops the sprite from changing.
        /// </summary>
        private MouseActionState mouseIconState;
        public Microsoft.Xna.Framework.Vector2 vMousePowerIconIndex;

        /// <summary>
        /// Track the left and right buttons across frames. Both are created in InitKeybinds. bDown
        /// is a latch that the update code can clear while the physical button is still held, which
        /// suppresses release handling until the next real press.
        /// </summary>
        MouseButtonState mouseButton_left;
        MouseButtonState mouseButton_right;

        /// <summary>
        /// Reset on each processed mouse frame and set true on the frame a tracked button's release
        /// is handled.
        /// </summary>
        public bool bMouseButtonReleasedThisFrame = false;

        /// <summary>
        /// Cursor position in renderer window units, scaled from raw mouse coordinates by the
        /// window-to-viewport ratio, so it can be compared with fWindowXSize and fWindowYSize.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 vMousePosition;
        /// <summary>
        /// World location under the cursor at the moment it was hidden; reset to Vector2.Zero near
        /// the start of UpdateMouseInformation.
        /// </summary>
        private Microsoft.Xna.Framework.Vector2 mouseLocWhenHiddenThisFrame;
        public dmActor mouseTargetedActor;

        /// <summary>
        /// Per-button record: action is what the left button does when held or clicked on the map,
        /// bDown is the latched pressed flag, and clickFrame is the UI frame under the cursor at
        /// press time, used on release to decide whether it was a click.
        /// </summary>
        private class MouseButtonState
        {
            public MouseActionState action;

            public bool bDown;

            public ui_mouseFrame clickFrame;
        }
        /// <summary>
        /// Captures the world location only on the transition from shown to hidden, so later calls
        /// in the same frame keep the first capture. The renderer returns a LocValue that is cast
        /// to Vector2.
        /// </summary>
        public void HideMouse()
        {
            if (!bHideMouse)
            {
                this.mouseLocWhenHiddenThisFrame = (Microsoft.Xna.Framework.Vector2)(dmUtilities.theGame.theRenderer.GetLocValueFromScreenCoordinates(this.vMousePosition));
            }
            this.bHideMouse = true;
        }
        public void ShowMouse()
        {
            this.bHideMouse = false;
        }
        public bool IsMouseHidden()
        {
            return this.bHideMouse;
        }
        /// <summary>
        /// Returns Vector2.Zero unless the cursor went from shown to hidden after
        /// UpdateMouseInformation reset the value this frame, e.g. when a stick move or a bound key
        /// hid it.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetMouseLocIfHiddenThisFrame()
        {
            return mouseLocWhenHiddenThisFrame;
        }

        /// <summary>
        /// While positive, SetMouseIconState ignores all requests and the icon stays unchanged. It
        /// is set to 0.2 after each mouse step and counted down by GameUpdateFrameDeltaTime in
        /// UpdateMouseInformation.
        /// </summary>
        public double mouseFreezeIconTimer = 0.0;

        /// <summary>
        /// Cooldown between stick-driven actions. It is decremented at the start of
        /// UpdateGamepadInformation and set to values from 0.1 to 0.5 after actions.
        /// movementButtonTimer accumulates while the run button is held; it is reset to zero on
        /// release, or to -1 by CancelGamepadRunModeBecauseEnemies.
        /// </summary>
        public double stickMovementDelayTimer = 0.0;
        public double movementButtonTimer = 0.0;

        public MouseActionState lastMouseActionState;

        /// <summary>
        /// UI frame under the cursor, recomputed on each processed mouse frame; null when the
        /// cursor is over the world.
        /// </summary>
        public ui_mouseFrame activeMouseFrame;

        /// <summary>
        /// Drag-and-drop state: mouseHeldArchetypeOrID names a dragged thing by string,
        /// mouseHeldHotbarable holds a dragged object, and the origin frame is where the drag
        /// began. StopMouseDragItemMode clears the held values and both flags but leaves the origin
        /// frame.
        /// </summary>
        public bool bMouseHoldingSpecialPower = false;
        public string mouseHeldArchetypeOrID = null;

        public bool bMouseHoldingGhostHotbarItem;
        public IHotbarable mouseHeldHotbarable = null;
        public ui_mouseFrame_DragAndDrop mouseDragAndDropOriginFrame;

        /// <summary>
        /// Cleared whenever a tracked button release is handled; this class never sets it.
        /// </summary>
        public string mouseDownFrameID;

        /// <summary>
        /// Shared by HideMouse, ShowMouse and the query methods. While it is true, IsActiveFrame
        /// and GetItemInActiveFrame report no hovered frame, and the tooltip is not moved with the
        /// cursor.
        /// </summary>
        private bool bHideMouse;

        #endregion MOUSEDECLARE


        #region KEYS

        /// <summary>
        /// Keys down this frame, minus a fixed set of keys that Update skips. The Q-motion check
        /// can remove numpad keys from it before key transitions are computed, so those keys
        /// neither trigger bindings nor enter the repeat table.
        /// </summary>
        public List<Keys> PressedKeys = new List<Keys>();
        private List<Keys> PreviousPressedKeys = new List<Keys>();

        /// <summary>
        /// True when any of the eight directional actions ended up in ExecutedActions this frame,
        /// whether it came from keys, mouse or gamepad.
        /// </summary>
        public bool bMovementKeysPressed = false;

        /// <summary>
        /// Milliseconds, since both are compared against ElapsedGameTime.TotalMilliseconds: a held
        /// key repeats first after 250 ms and then about every 30 ms.
        /// </summary>
        private double dButtonRepeatRate = 30.0;
        private double dButtonRepeatDelay = 250.0;

        /// <summary>
        /// Fixed unshifted-to-shifted character pairs used for text entry; they do not depend on
        /// whatever keyboard layout the system reports.
        /// </summary>
        private Dictionary<char, char> ShiftedKeyValues = new Dictionary<char, char>();
        /// <summary>
        /// Characters for punctuation keys and Space without Shift; GetSingleCharacter looks here
        /// before trying letters and digits.
        /// </summary>
        Dictionary<Keys, char> SpecialKeyValues = new Dictionary<Keys, char>();

        /// <summary>
        /// Set near the start of Update from PressedKeys, with either the left or right key
        /// counting, so the mouse handler, the gamepad handler and binding lookup all see the same
        /// values in one frame.
        /// </summary>
        public bool bAltIsDown;
        public bool bShiftIsDown;
        public bool bCtrlIsDown;

        public bool bLShoulderIsDown;

        /// <summary>
        /// Sign of the wheel change this frame: 1, -1 or 0, however far the wheel moved.
        /// </summary>
        public int iMouseWheelDelta;

        #endregion KEYS


        /// <summary>
        /// The item or power whose hotbar activation last entered targeting; activating that same
        /// one again confirms the selected tile rather than starting over.
        /// </summary>
        private IHotbarable hotbarableInTargetingMode;

        /// <summary>
        /// Does no setup. InitKeybinds must be called before Update, since the mouse button
        /// records, faceButtonState and the binding tables are created there.
        /// </summary>
        public dmInput(dmGame theGame)
        {
        }


        /// <summary>
        /// Call once: the character tables are filled with Dictionary.Add, so a second call throws
        /// on the duplicate keys, and bindings would be appended again.
        /// </summary>
        public void InitKeybinds()
        {
            BindActionKeys();
            SetShiftedKeyValues();
            SetSpecialKeyValues();

            mouseButton_left = new MouseButtonState();
            mouseButton_right = new MouseButtonState();

            // A stick axis counts only beyond 0.2 in magnitude; a value of exactly 0.2 falls into
            // no direction band.
            fGamepadDeadzone = 0.2f;
            // Entries are, in order, Y, B, A and X, as filled by UpdateGamepadInformation; hotbar
            // button index i uses the same order.
            faceButtonState = new bool[4];

            numpadToVectorMap = new Dictionary<Keys, Vector2>();
            numpadToVectorMap[Keys.NumPad8] = new Vector2(0, 1);
            numpadToVectorMap[Keys.NumPad6] = new Vector2(1, 0);
            numpadToVectorMap[Keys.NumPad2] = new Vector2(0, -1);
            numpadToVectorMap[Keys.NumPad4] = new Vector2(-1, 0);
            numpadToVectorMap[Keys.NumPad9] = new Vector2(+1, +1);
            numpadToVectorMap[Keys.NumPad3] = new Vector2(+1, -1);
            numpadToVectorMap[Keys.NumPad1] = new Vector2(-1, -1);
            numpadToVectorMap[Keys.NumPad7] = new Vector2(-1, +1);
        }

        void AddActionKeybind(Keys BoundKey, ActionButton Action)
        {
            AddActionKeybind(BoundKey, Action, false, false, false);
        }

        /// <summary>
        /// Adds an action to the key's binding whose Shift/Ctrl/Alt triple matches exactly, or
        /// creates that binding when none matches. Example: Down already has a plain binding;
        /// adding InventoryScrollDownFast with Ctrl creates a second, Ctrl-only binding on Down, so
        /// its list then has two entries. Adding an action already present on the matching binding
        /// changes nothing.
        /// </summary>
        void AddActionKeybind(Keys BoundKey, ActionButton Action, bool bRequiresShift, bool bRequiresCtrl, bool bRequiresAlt)
        {
            if(ActionKeyBindsMapping.ContainsKey(BoundKey))
            {
                List<KeyBinding> BindList = ActionKeyBindsMapping[BoundKey];
                foreach(KeyBinding bind in BindList)
                {
                    // Actions in the two fast-scroll ranges mark their binding multiModifiersOK,
                    // so it fires whatever modifiers are held. The range tests rely on those
                    // ActionButton members being declared next to each other.
                    if(((Action >= ActionButton.InventoryScrollDownFast && Action <= ActionButton.InventoryScrollUpFast) ||
                       (Action >= ActionButton.CombatLogscrollDownFast && Action <= ActionButton.CombatLogScrollUpFast)) &&
                       bind.bShifted == bRequiresShift && bind.bControl == bRequiresCtrl && bind.bAlt == bRequiresAlt)
                    {
                        bind.multiModifiersOK = true;
                    }
                    if (bind.bShifted == bRequiresShift && bind.bControl == bRequiresCtrl && bind.bAlt == bRequiresAlt)
                    {
                        List<ActionButton> ActionList = bind.BoundActions;
                        if(!ActionList.Contains(Action))
                        {
                            ActionList.Add(Action);
                        }
                        // There is at most one binding per modifier triple, so stopping at the
                        // first match is enough.
                        return;
                    }
                }

                // Reached when the key has bindings but none with this modifier triple.
                KeyBinding newBind = new KeyBinding(bRequiresShift, bRequiresCtrl, bRequiresAlt);
                if ((Action >= ActionButton.InventoryScrollDownFast && Action <= ActionButton.InventoryScrollUpFast) ||
                   (Action >= ActionButton.CombatLogscrollDownFast && Action <= ActionButton.CombatLogScrollUpFast))
                {
                    newBind.multiModifiersOK = true;
                }
                newBind.BoundActions.Add(Action);
                BindList.Add(newBind);
            }
            else
            {
                List<KeyBinding> newBindList = new List<KeyBinding>();
                KeyBinding newBind = new KeyBinding(bRequiresShift, bRequiresCtrl, bRequiresAlt);
                if ((Action >= ActionButton.InventoryScrollDownFast && Action <= ActionButton.InventoryScrollUpFast) ||
                   (Action >= ActionButton.CombatLogscrollDownFast && Action <= ActionButton.CombatLogScrollUpFast))
                {
                    newBind.multiModifiersOK = true;
                }
                newBind.BoundActions.Add(Action);
                newBindList.Add(newBind);
                this.ActionKeyBindsMapping.Add(BoundKey, newBindList);
            }
        }

        /// <summary>
        /// Messages for rejected lines in the keybinds file. The list is reset on each load and
        /// shown in a dialog at the end if it has any entries.
        /// </summary>
        public List<string> listKeybindFailures;
        /// <summary>
        /// Reads lines of the form key=Action or key,modifier=Action from keybinds.txt in the base
        /// directory. Blank lines and lines whose first character is ';' are skipped, but a line
        /// with spaces before the ';' is parsed as a binding. After reading, a few actions missing
        /// from the file get default keys. Failures are collected rather than thrown, so one bad
        /// line does not stop the rest.
        /// </summary>
        private void BindActionKeys()
        {
            listKeybindFailures = new List<string>();
            List<ActionButton> boundActions = new List<ActionButton>();
            string fileLoc = dmUtilities.GetBaseDirectory() + "keybinds.txt";
            // When the user file is absent it is created by copying
            // Content/default_keybinds_restore_file.txt, so the parsing below always reads from
            // fileLoc.
            if (!File.Exists(fileLoc))
            {
                StreamReader reader = new StreamReader("Content/default_keybinds_restore_file.txt");
                string fileContents = reader.ReadToEnd();
                reader.Close();

                StreamWriter writer = new StreamWriter(fileLoc);
                writer.Write(fileContents);
                writer.Close();
            }

            StreamReader sr = new StreamReader(fileLoc);
            while (!sr.EndOfStream)
            {
                string text = sr.ReadLine();
                if (string.IsNullOrWhiteSpace(text) || text[0] == ';') continue;
                // Split on '=': text after a second '=' is ignored, and a line without '=' is
                // rejected. Example: "Down,ctrl=InventoryScrollDownFast" gives the key part
                // "Down,ctrl" and the action part "InventoryScrollDownFast".
                string[] parsedLine = text.Split('=');
                if (parsedLine.Length < 2)
                {
                    listKeybindFailures.Add("Bad line '" + text + "'");
                    continue;
                }
                string keySpecifier = parsedLine[0];
                string actionSpecifier = parsedLine[1];

                bool bNeedsShift = false;
                bool bNeedsCtrl = false;
                bool bNeedsAlt = false;

                // Only the first word after the comma is read, and matching is case-sensitive. An
                // unrecognised modifier such as "Shift" leaves all flags false, so the key is
                // bound without a modifier.
                if (keySpecifier.Contains(','))
                {
                    string[] split = keySpecifier.Split(',');
                    switch (split[1])
                    {
                        case "shift":
                            bNeedsShift = true;
                            break;
                        case "ctrl":
                            bNeedsCtrl = true;
                            break;
                        case "control":
                            bNeedsCtrl = true;
                            break;
                        case "alt":
                            bNeedsAlt = true;
                            break;
                    }

                    keySpecifier = split[0];
                }

                ActionButton action;
                // Parsed by enum name; a failure skips the whole line, so its key is not bound.
                if(!Enum.TryParse<ActionButton>(actionSpecifier, out action))
                {
                    listKeybindFailures.Add("Bad command '" + actionSpecifier + "' in line '" + text + "'");
                    continue;
                }
                // The five mouse specifiers store their action in a field instead of the key
                // table; any other key part must parse as a Keys name.
                switch(keySpecifier)
                {
                    case "mwheel_up":
                        action_mwheel_up = action;
                        break;
                    case "mwheel_down":
                        action_mwheel_down = action;
                        break;
                    case "mouse3":
                        action_mouse3 = action;
                        break;
                    case "mouse4":
                        action_mouse4 = action;
                        break;
                    case "mouse5":
                        action_mouse5 = action;
                        break;
                    default:
                        {
                            Keys key;
                            if(!Enum.TryParse<Keys>(keySpecifier, out key))
                            {
                                listKeybindFailures.Add("Bad key '" + keySpecifier + "' in line '" + text + "'");
                                // Inside the switch, continue moves on to the next file line, so
                                // an unparseable key does not count its action as bound.
                                continue;
                            }
                            AddActionKeybind(key, action, bNeedsShift, bNeedsCtrl, bNeedsAlt);
                        }
                        break;
                }
                // Records each action the file bound, including mouse ones, so the defaults below
                // are added only for actions the file never mentions.
                boundActions.Add(action);
            }
            sr.Close();

            // Defaults are added even when the default key already has bindings: if the file bound
            // Q to something else, DropItem is appended to Q's plain binding beside it.
            if(!boundActions.Contains(ActionButton.DropItem))
            {
                AddActionKeybind(Keys.Q, ActionButton.DropItem);
            }
            if (!boundActions.Contains(ActionButton.OpenPetMenu))
            {
                AddActionKeybind(Keys.P, ActionButton.OpenPetMenu);
            }
            if (!boundActions.Contains(ActionButton.CombatLogUp))
            {
                AddActionKeybind(Keys.PageUp, ActionButton.CombatLogUp);
            }
            if (!boundActions.Contains(ActionButton.CombatLogDown))
            {
                AddActionKeybind(Keys.PageDown, ActionButton.CombatLogDown);
            }
            if(!boundActions.Contains(ActionButton.ToggleFullCombatLog))
            {
                AddActionKeybind(Keys.L, ActionButton.ToggleFullCombatLog, false, true, false);
            }
            if(!boundActions.Contains(ActionButton.InventoryScrollDownFast))
            {
                AddActionKeybind(Keys.Down, ActionButton.InventoryScrollDownFast, false, true, false);
            }
            if(!boundActions.Contains(ActionButton.InventoryScrollUpFast))
            {
                AddActionKeybind(Keys.Up, ActionButton.InventoryScrollUpFast, false, true, false);
            }
            // The F1 check gates all ten slot bindings: if the file binds UseSlotF1 at all, none
            // of F2 to F10 get defaults.
            if(!boundActions.Contains(ActionButton.UseSlotF1))
            {
                AddActionKeybind(Keys.F1, ActionButton.UseSlotF1, false, false, false);
                AddActionKeybind(Keys.F2, ActionButton.UseSlotF2, false, false, false);
                AddActionKeybind(Keys.F3, ActionButton.UseSlotF3, false, false, false);
                AddActionKeybind(Keys.F4, ActionButton.UseSlotF4, false, false, false);
                AddActionKeybind(Keys.F5, ActionButton.UseSlotF5, false, false, false);
                AddActionKeybind(Keys.F6, ActionButton.UseSlotF6, false, false, false);
                AddActionKeybind(Keys.F7, ActionButton.UseSlotF7, false, false, false);
                AddActionKeybind(Keys.F8, ActionButton.UseSlotF8, false, false, false);
                AddActionKeybind(Keys.F9, ActionButton.UseSlotF9, false, false, false);
                AddActionKeybind(Keys.F10, ActionButton.UseSlotF10, false, false, false);

            }

            // Builds one dialog listing every failure, with a single "Ok!" response.
            if(listKeybindFailures.Count > 0)
            {
                dmDialogBox dialog = new dmDialogBox();
                dialog.strDialogText =  "There is a problem with " + listKeybindFailures.Count + " of the entries in keybinds.txt. \n ";
                foreach(string fail in listKeybindFailures)
                {
                    dialog.strDialogText += "\n " + fail;
                }
                dialog.strDialogText += "\n \n The remainder of the keybinds should work as normal!";

                dialog.bUseInstigatorSpriteList = true;
                dialog.instigatorSprites.Add(dmUtilities.theGame.theRenderer.GetSpriteByName("scorpion_compy_sprite"));
                dialog.iNumResponses = 1;
                dialog.dialogResponses[0] = "Ok!";
                dmUtilities.theGame.SpawnDialog(dialog, 0.0f);
            }
        }

        #region INPUT_STRING_FUNCTIONS

        /// <summary>
        /// Read only through GetShiftedValue, for characters that come from special keys and digit
        /// keys.
        /// </summary>
        private void SetShiftedKeyValues()
        {
            ShiftedKeyValues.Add('`', '~');
            ShiftedKeyValues.Add('1', '!');
            ShiftedKeyValues.Add('2', '@');
            ShiftedKeyValues.Add('3', '#');
            ShiftedKeyValues.Add('4', '$');
            ShiftedKeyValues.Add('5', '%');
            ShiftedKeyValues.Add('6', '^');
            ShiftedKeyValues.Add('7', '&');
            ShiftedKeyValues.Add('8', '*');
            ShiftedKeyValues.Add('9', '(');
            ShiftedKeyValues.Add('0', ')');
            ShiftedKeyValues.Add('-', '_');
            ShiftedKeyValues.Add('=', '+');
            ShiftedKeyValues.Add('[', '{');
            ShiftedKeyValues.Add(']', '}');
            ShiftedKeyValues.Add('\\', '|');
            ShiftedKeyValues.Add(';', ':');
            ShiftedKeyValues.Add('\'', '"');
            ShiftedKeyValues.Add(',', '<');
            ShiftedKeyValues.Add('.', '>');
            ShiftedKeyValues.Add('/', '?');
        }

        private void SetSpecialKeyValues()
        {
            SpecialKeyValues.Add(Keys.OemOpenBrackets, '[');
            SpecialKeyValues.Add(Keys.OemCloseBrackets, ']');
            SpecialKeyValues.Add(Keys.OemComma, ',');
            SpecialKeyValues.Add(Keys.OemPeriod, '.');
            SpecialKeyValues.Add(Keys.OemQuestion, '/');
            SpecialKeyValues.Add(Keys.OemSemicolon, ';');
            SpecialKeyValues.Add(Keys.OemQuotes, '\'');
            SpecialKeyValues.Add(Keys.OemPipe, '\\');
            SpecialKeyValues.Add(Keys.OemMinus, '-');
            SpecialKeyValues.Add(Keys.OemPlus, '=');
            SpecialKeyValues.Add(Keys.OemTilde, '`');
            SpecialKeyValues.Add(Keys.Space, ' ');
        }

        #endregion INPUT_STRING_FUNCTIONS


        /// <summary>
        /// Clamps the target to at least 8 pixels inside the renderer window on each side before
        /// moving the system cursor. Example: in a window 1280 wide, x = 2000 becomes 1272 and x =
        /// -5 becomes 8.
        /// </summary>
        public void SetMousePositionPx(int x, int y)
        {
            wg2DRenderer renderer = dmUtilities.theGame.theRenderer;
            x = (int)MathHelper.Min(renderer.fWindowXSize - 8, MathHelper.Max(8, x));
            y = (int)MathHelper.Min(renderer.fWindowYSize - 8, MathHelper.Max(8, y));
            Mouse.SetPosition(x, y);
        }
        /// <summary>
        /// Sets the cursor icon and, when the left button is not held, the action a left click will
        /// perform. Order matters: the freeze timer blocks everything, including
        /// lastMouseActionState. Drag mode records lastMouseActionState but keeps the dragged
        /// sprite and action. A held button keeps the action chosen at press time, so hovering
        /// something else mid-hold does not change what the hold does.
        /// </summary>
        public void SetMouseIconState(MouseActionState m)
        {
            if (this.mouseFreezeIconTimer > 0.0)
            {
                return;
            }

            dmGame gameInst = dmUtilities.theGame;

            lastMouseActionState = m;

            if (mouseButton_left.action == MouseActionState.dragobject)
                return;

            this.mouseSprite = gameInst.theRenderer.GetSpriteByName("ui_mouse");

            if (!mouseButton_left.bDown)
            {
                this.mouseButton_left.action = m;
            }

            this.mouseIconState = m;

            // States without a case keep cell (0, 0).
            Microsoft.Xna.Framework.Vector2 vIconIndex = new Microsoft.Xna.Framework.Vector2(0, 0);

            switch (this.mouseIconState)
            {
                case MouseActionState.look:
                    vIconIndex = this.mouseicon_look;
                    break;
                case MouseActionState.spell:
                case MouseActionState.wizard_staff_ranged:
                    vIconIndex = this.mouseicon_spell;
                    break;
                case MouseActionState.ranged:
                    vIconIndex = this.mouseicon_ranged;
                    break;
                case MouseActionState.move:
                    vIconIndex = this.mouseicon_move;
                    break;
                case MouseActionState.onestep:
                    vIconIndex = this.mouseicon_onestep;
                    break;
                case MouseActionState.melee:
                    vIconIndex = this.mouseicon_melee;
                    break;
                case MouseActionState.jibba:
                    vIconIndex = this.mouseicon_jibba;
                    break;
                case MouseActionState.wait:
                    vIconIndex = this.mouseicon_wait;
                    break;
                case MouseActionState.useskill:
                    vIconIndex = this.mouseicon_hand;
                    break;
                case MouseActionState.uipointer:
                    vIconIndex = mouseicon_uipointer;
                    break;
                case MouseActionState.entergateway:
                    vIconIndex = mouseicon_entergateway;
                    break;
                case MouseActionState.identify:
                    vIconIndex = mouseicon_id;
                    break;
                case MouseActionState.identify_blocked:
                    vIconIndex = mouseicon_id_blocked;
                    break;
                case MouseActionState.swap_position:
                    vIconIndex = mouseicon_swap_position;
                    break;
                case MouseActionState.shop:
                    vIconIndex = mouseicon_shop;
                    break;
                default:
                    break;
            }

            // In edit mode the state's cell is replaced by one of the two editor cells, chosen by
            // the current brush mode, though the state itself is still stored.
            if (gameInst.InEditMode())
            {
                if (gameInst.editmode_brushMode == LevelEditBrushType.objects)
                {
                    vIconIndex = mouseicon_editor_object;
                }
                else
                {
                    vIconIndex = mouseicon_editor_tiles;
                }
            }

            this.mouseSprite.xLoc = (int)vIconIndex.X;
            this.mouseSprite.yLoc = (int)vIconIndex.Y;
        }

        public bool MouseButtonsAreDown()
        {
            return mouseButton_left.bDown || mouseButton_right.bDown;
        }

        /// <summary>
        /// Starts a drag identified by an ID string, with a given icon. Setting the left action to
        /// dragobject makes SetMouseIconState stop replacing the sprite; mouseHeldHotbarable is
        /// left as it was.
        /// </summary>
        public void StartMouseDragItemMode(string strItemID, dmSprite icon)
        {
            mouseHeldArchetypeOrID = strItemID;
            mouseButton_left.action = MouseActionState.dragobject;
            mouseSprite = icon;
        }

        /// <summary>
        /// Starts a drag of a hotbar-capable object. With a null object the current cursor sprite
        /// stays and no pickup sound plays, but drag mode still begins.
        /// </summary>
        public void StartMouseDragItemMode(IHotbarable hotbarableThing, ui_mouseFrame_DragAndDrop originFrame)
        {
            mouseHeldArchetypeOrID = null;
            mouseButton_left.action = MouseActionState.dragobject;
            mouseHeldHotbarable = hotbarableThing;
            if (mouseHeldHotbarable != null)
            {
                mouseSprite = hotbarableThing.GetHotbarSprite(EHotbarableSpriteCondition.Color);
                mouseHeldHotbarable.PlayPickupSFX();
            }
            mouseDragAndDropOriginFrame = originFrame;
        }

        /// <summary>
        /// Ends a drag by returning the left action to uipointer. The cursor sprite is restored
        /// only by the next SetMouseIconState call, and the origin frame is kept.
        /// </summary>
        public void StopMouseDragItemMode()
        {
            this.mouseHeldArchetypeOrID = null;
            mouseHeldHotbarable = null;
            this.mouseButton_left.action = MouseActionState.uipointer;
            bMouseHoldingGhostHotbarItem = false;
            bMouseHoldingSpecialPower = false;
        }

        public bool InDragItemMode()
        {
            return this.mouseButton_left.action == MouseActionState.dragobject;
        }

        /// <summary>
        /// A negative iHotbarSlot on the origin frame means the drag did not start in a hotbar
        /// slot.
        /// </summary>
        public bool WasDragItemOriginHotbarSlot()
        {
            return mouseDragAndDropOriginFrame != null && mouseDragAndDropOriginFrame.iHotbarSlot >= 0;
        }
        /// <summary>
        /// Example output while dragging with the left button down: "dragobject: &lt;id&gt;: l_down
        /// ". When no hotbarable is held and the ghost flag is set, the ID appears twice.
        /// </summary>
        public string GetMouseDebugString()
        {
            string text = mouseButton_left.action.ToString();

            text += ": " + this.mouseHeldArchetypeOrID;
            if (mouseHeldHotbarable != null)
                text += mouseHeldHotbarable.GetHotbarableName();

            else if (bMouseHoldingGhostHotbarItem)
                text += mouseHeldArchetypeOrID;

            if (mouseButton_left.bDown)
                text += ": l_down ";
            if (mouseButton_right.bDown)
                text += ": r_down ";

            return text;
        }

        /// <summary>
        /// Chooses the cursor action for a hovered tile by ranking its contents. A gateway on the
        /// hero's own tile ranks 5, the hero ranks 4 (only when bSetMouseTargetedActor is set), a
        /// creature ranks 2 and anything else ranks 1. A later actor replaces the result only if it
        /// ranks higher than the best so far. An empty tile yields uipointer and, when targeting is
        /// requested, clears mouseTargetedActor.
        /// </summary>
        public MouseActionState ReturnBestIconForTileContents(WorldTile tile, bool bSetMouseTargetedActor)
        {
            if(dmUtilities.theGame.InEditMode())
            {
                return MouseActionState.uipointer;
            }

            int bestTileObjectType = 0;
            dmActor bestTileObject = null;
            dmHero hero = dmUtilities.theGame.dungeonMans;

            MouseActionState resultIcon = MouseActionState.uipointer;


            // Distance from the hero to the hovered tile; 1 means an adjacent tile, which decides
            // onestep versus move and whether Shift forces a ranged attack.
            int flatTileDistance = tile.Location.FlatTileDistanceFrom(hero.Location);

            foreach (dmActor actor in tile.ContainedObjects())
            {
                if(bestTileObjectType < 5)
                {
                    if(actor is dmGateway)
                    {
                        if(actor.Location == hero.Location)
                        {
                            resultIcon = MouseActionState.entergateway;
                            bestTileObject = actor;
                            bestTileObjectType = 5;
                        }
                    }
                }
                // Without bSetMouseTargetedActor the hero case sets an icon but not a rank, so a
                // creature or another actor later in the list can still replace it.
                if (bestTileObjectType < 4 && actor == hero)
                {
                    if (bSetMouseTargetedActor)
                    {
                        resultIcon = MouseActionState.wait;
                        bestTileObject = actor;
                        bestTileObjectType = 4;
                    }
                    else if(!bGamepadRunMode)
                    {
                        resultIcon = MouseActionState.onestep;
                    }
                    else
                    {
                        resultIcon = MouseActionState.move;
                    }
                }
                else if (bestTileObjectType < 2 && actor is dmCreature)
                {
                    dmCreature cre = actor as dmCreature;
                    int targetDistance = cre.Location.FlatTileDistanceFrom(hero.Location);
                    if (hero.IsFriendOf(cre.strMyAllegiance))
                    {
                        resultIcon = cre.GetMouseActionForFriendlyMouseover();
                    }
                    else if (hero.IsEnemyOf(cre.strMyAllegiance))
                    {
                        if (bSetMouseTargetedActor)
                        {
                            dmWeapon heroWeapon = (dmWeapon)hero.GetItemForSlot(ESlot.ES_Ranged);
                            if (heroWeapon != null && (heroWeapon is dmRangedWeapon || heroWeapon is dmPolearm))
                            {
                                if (heroWeapon.iRange >= targetDistance)
                                {
                                    if ((flatTileDistance == 1 && bShiftIsDown) || targetDistance > 1)
                                    {
                                        resultIcon = MouseActionState.ranged;
                                    }
                                    else
                                    {
                                        resultIcon = MouseActionState.melee;
                                    }
                                }
                                else
                                {
                                    resultIcon = MouseActionState.melee;
                                }
                            }
                            else if(heroWeapon != null && heroWeapon is dmWizardStaff)
                            {
                                if ((flatTileDistance == 1 && bShiftIsDown) || targetDistance > 1)
                                {
                                    resultIcon = MouseActionState.wizard_staff_ranged;
                                }
                                else
                                {
                                    resultIcon = MouseActionState.melee;
                                }
                            }
                            else
                            {
                                resultIcon = MouseActionState.melee;
                            }
                        }
                        else
                        {
                            resultIcon = MouseActionState.melee;
                        }
                    }
                    bestTileObject = actor;
                    bestTileObjectType = 2;
                }
                else if (bestTileObjectType < 1)
                {
                    if ((actor is dmUsableActor || !actor.bBlockTileEntry) && !bShiftIsDown)
                    {
                        resultIcon = (flatTileDistance == 1) ? MouseActionState.onestep : MouseActionState.move;
                    }
                    else
                    {
                        resultIcon = MouseActionState.look;
                    }
                    bestTileObject = actor;
                    bestTileObjectType = 1;
                }
            }

            // Only a call that asks for it changes the targeted actor, so icon-only queries leave
            // the previous target in place.
            if (bSetMouseTargetedActor)
            {
                mouseTargetedActor = bestTileObject;
            }
            return resultIcon;
        }

        public bool bHideGamepadIcon = false;

        /// <summary>
        /// Set by other code; consulted when a face button is pressed in masteries mode while a
        /// trigger hotbar is active.
        /// </summary>
        public dmPerk gamepad_perkCurrentlySelectedInMasteriesPanel;

        /// <summary>
        /// Assigns the power highlighted in the select-power list to every face button pressed this
        /// frame on the active trigger hotbar. The list is the hero's usable powers followed by the
        /// hero's other powers not already included, minus hidden ones. game.iListBoxIndex indexes
        /// this list, and an index past the end does nothing.
        /// </summary>
        private void HandleGamepadSelectPowerInput(ActionButton executeMe)
        {
            dmGame game = dmUtilities.theGame;
            if (activeGamepadHotbar != null)
            {
                List<dmSpecialPower> allPowers = game.dungeonMans.GetUsablePowers();
                foreach (dmSpecialPower power in game.dungeonMans.specialPowers)
                {
                    if (power != null && !allPowers.Contains(power))
                    {
                        allPowers.Add(power);
                    }
                }

                allPowers.RemoveAll((p) => p.bHideFromLists);

                if (game.iListBoxIndex >= allPowers.Count)
                {
                    return;
                }
                dmSpecialPower selectedPower = allPowers[game.iListBoxIndex];
                if (selectedPower == null)
                {
                    return;
                }

                for (int i = 0; i < 4; ++i)
                {
                    if (faceButtonState[i])
                    {
                        activeGamepadHotbar.AssignHotbarableToButton(i, selectedPower);
                        dmAudio.PlayUIFX("ui_confirm");
                    }
                }
            }
        }

        /// <summary>
        /// When Q-movement is enabled and the options menu is closed, a held numpad key replaces
        /// the stick direction. The key is removed from PressedKeys, which keeps it out of key
        /// bindings and auto-repeat for this frame. With several numpad keys held, the last one met
        /// in the map's enumeration sets the direction. Returns whether any key was found.
        /// </summary>
        private bool CheckKeypadInputForQMotionAndSimulateGamepadDirection(ref Microsoft.Xna.Framework.Vector2 pressedDirection)
        {
            if (!dmUtilities.theGame.option_enableQMovement || dmUtilities.theGame.bOptionsMode)
            {
                return false;
            }

            bool bGotSomeInput = false;

            foreach (Keys key in numpadToVectorMap.Keys)
            {
                if (PressedKeys.Contains(key))
                {
                    pressedDirection = numpadToVectorMap[key];
                    PressedKeys.Remove(key);
                    bGotSomeInput = true;
                }
            }

            return bGotSomeInput;
        }

        /// <summary>
        /// Shows the on-screen direction arrow only while the direction is non-zero.
        /// </summary>
        private void UpdateGamepadArrow(Vector2 stickDirection)
        {
            dmUtilities.theGame.gamepadAnalogArrow.bDoDisplay = stickDirection != Vector2.Zero;
            dmUtilities.theGame.gamepadAnalogArrow.direction = stickDirection;
        }

        /// <summary>
        /// Reads the first gamepad and emits actions in stages: edge-detected face buttons, the
        /// left stick (or a numpad key) classified into eight directions, stick clicks, menu
        /// buttons, trigger hotbars, then either menu navigation or in-world movement. Face-button
        /// hotbar use and open menus both return early, so the later stages run only when neither
        /// applies. It also updates hero facing and whether the mouse or the gamepad marker is
        /// shown.
        /// </summary>
        private void UpdateGamepadInformation(GameTime gameTime)
        {
            dmGame game = dmUtilities.theGame;
            dmUIMouseFrameManager frameManager = game.theUIFrames;
            bool bHeroExists = game.dungeonMans != null;

            // Run mode lasts only for a frame in which the run branch below sets it;
            // ReturnBestIconForTileContents reads it when the hero is hovered.
            this.bGamepadRunMode = false;

            if (stickMovementDelayTimer > 0)
            {
                stickMovementDelayTimer -= game.GameUpdateFrameDeltaTime;
            }

            previousGamepadState = currentGamepadState;
            currentGamepadState = GamePad.GetState(PlayerIndex.One);
            GamePadThumbSticks thumbSticks = currentGamepadState.ThumbSticks;
            Vector2 currentDirection = thumbSticks.Left;

            ActionButton simulatedInput = ActionButton.NoAction;
            ActionButton gamepadTargetInput = ActionButton.NoAction;

            // faceButtonState is true only on the frame a button goes down, while
            // bPressedFaceButton is true for as long as any face button is held.
            faceButtonState[0] = ((currentGamepadState.IsButtonDown(Buttons.Y) && !previousGamepadState.IsButtonDown(Buttons.Y)));
            faceButtonState[1] = ((currentGamepadState.IsButtonDown(Buttons.B) && !previousGamepadState.IsButtonDown(Buttons.B)));
            faceButtonState[2] = ((currentGamepadState.IsButtonDown(Buttons.A) && !previousGamepadState.IsButtonDown(Buttons.A)));
            faceButtonState[3] = ((currentGamepadState.IsButtonDown(Buttons.X) && !previousGamepadState.IsButtonDown(Buttons.X)));

            bool bPressedFaceButton =
                    currentGamepadState.IsButtonDown(Buttons.Y) ||
                    currentGamepadState.IsButtonDown(Buttons.X) ||
                    currentGamepadState.IsButtonDown(Buttons.A) ||
                   currentGamepadState.IsButtonDown(Buttons.B);

            bHeyWeMovedTheSticksThisTurn = false;

            CheckKeypadInputForQMotionAndSimulateGamepadDirection(ref currentDirection);

            UpdateGamepadArrow(currentDirection);


            CompassDirection bestCompassDirection = CompassDirection.CD_MAX;

            // Each axis falls into one of three bands split at the deadzone, and the pair picks
            // one of eight directions, with +Y as up. Examples: (0.9, 0.1) gives Right and CD_E;
            // (0.5, -0.5) gives DownRight and CD_SE; (0.1, 0.1) gives nothing. A value of exactly
            // 0.2 on either axis fits no band, so no direction is produced.
            if (currentDirection.X > fGamepadDeadzone)
            {
                if (Math.Abs(currentDirection.Y) < fGamepadDeadzone)
                {
                    simulatedInput = ActionButton.Right;
                    bestCompassDirection = CompassDirection.CD_E;
                    gamepadTargetInput = ActionButton.GamepadTargetRight;
                }
                else if (currentDirection.Y < fGamepadDeadzone * -1)
                {
                    simulatedInput = ActionButton.DownRight;
                    bestCompassDirection = CompassDirection.CD_SE;
                    gamepadTargetInput = ActionButton.GamepadTargetRight;
                }
                else if (currentDirection.Y > fGamepadDeadzone)
                {
                    simulatedInput = ActionButton.UpRight;
                    bestCompassDirection = CompassDirection.CD_NE;
                    gamepadTargetInput = ActionButton.GamepadTargetLeft;
                }
            }
            else if (Math.Abs(currentDirection.X) < fGamepadDeadzone)
            {
                if (currentDirection.Y < fGamepadDeadzone * -1)
                {
                    simulatedInput = ActionButton.Down;
                    bestCompassDirection = CompassDirection.CD_S;
                    gamepadTargetInput = ActionButton.GamepadTargetDown;
                }
                else if (currentDirection.Y > fGamepadDeadzone)
                {
                    simulatedInput = ActionButton.Up;
                    bestCompassDirection = CompassDirection.CD_N;
                    gamepadTargetInput = ActionButton.GamepadTargetUp;
                }
            }
            else if (currentDirection.X < fGamepadDeadzone * -1)
            {
                if (Math.Abs(currentDirection.Y) < fGamepadDeadzone)
                {
                    simulatedInput = ActionButton.Left;
                    bestCompassDirection = CompassDirection.CD_W;
                    gamepadTargetInput = ActionButton.GamepadTargetLeft;
                }
                else if (currentDirection.Y < fGamepadDeadzone * -1)
                {
                    simulatedInput = ActionButton.DownLeft;
                    bestCompassDirection = CompassDirection.CD_SW;
                    gamepadTargetInput = ActionButton.GamepadTargetDown;
                }
                else if (currentDirection.Y > fGamepadDeadzone)
                {
                    simulatedInput = ActionButton.UpLeft;
                    bestCompassDirection = CompassDirection.CD_NW;
                    gamepadTargetInput = ActionButton.GamepadTargetUp;
                }
            }
            // Stick clicks count only while the stick gives no direction. Clicking the left stick
            // produces Wait, also adds LockInventoryItem, and calls JuggleMe(2.0f) on the hero;
            // clicking the right stick requests the context menu.
            if (simulatedInput == ActionButton.NoAction)
            {
                if (currentGamepadState.IsButtonDown(Buttons.LeftStick) && !previousGamepadState.IsButtonDown(Buttons.LeftStick))
                {
                    simulatedInput = ActionButton.Wait;
                    ExecutedActions.Add(ActionButton.LockInventoryItem);
                    if (game.dungeonMans != null)
                        game.dungeonMans.JuggleMe(2.0f);
                }
                else if (currentGamepadState.IsButtonDown(Buttons.RightStick) && !previousGamepadState.IsButtonDown(Buttons.RightStick))
                {
                    ExecutedActions.Add(ActionButton.ContextMenu_ViaGamepad);
                }
            }
            if (simulatedInput != ActionButton.NoAction)
            {
                bHeyWeMovedTheSticksThisTurn = true;
            }

            // The targeted tile is the hero's neighbour in the stick's direction. It is
            // invalidated when the stick is idle or any face button is held.
            if (bestCompassDirection == CompassDirection.CD_MAX || bPressedFaceButton)
            {
                game.gamepadTargetedTileLocation.Invalidate();
            }
            else
            {
                Vector2 otherVector = dmUtilities.GetVectorFromCompassDirection(bestCompassDirection);
                if (game.dungeonMans != null)
                {
                    game.gamepadTargetedTileLocation = game.dungeonMans.Location + otherVector;
                }
            }

            bLShoulderIsDown = currentGamepadState.IsButtonDown(Buttons.LeftShoulder);

            // Back, Start and D-pad left/right each fire once per press, whatever menu is open,
            // because they run before the early returns.
            if (currentGamepadState.IsButtonDown(Buttons.Back) && !previousGamepadState.IsButtonDown(Buttons.Back))
            {
                ExecutedActions.Add(ActionButton.ShowMap);
            }

            if (currentGamepadState.IsButtonDown(Buttons.Start) && !previousGamepadState.IsButtonDown(Buttons.Start))
            {
                ExecutedActions.Add(ActionButton.OpenGameMenu);
            }
            if (currentGamepadState.IsButtonDown(Buttons.DPadLeft) && !previousGamepadState.IsButtonDown(Buttons.DPadLeft))
            {
                ExecutedActions.Add(ActionButton.ShowMasteries);
            }
            if (currentGamepadState.IsButtonDown(Buttons.DPadRight) && !previousGamepadState.IsButtonDown(Buttons.DPadRight))
            {
                ExecutedActions.Add(ActionButton.ShowEquipment);
            }

            // A trigger counts as pulled beyond 0.4. With both pulled the combined hotbar shows,
            // otherwise the one for the pulled trigger, and only the active hotbar is drawn.
            activeGamepadHotbar = null;
            bool bLTrigger = currentGamepadState.Triggers.Left > 0.4f;
            bool bRTrigger = currentGamepadState.Triggers.Right > 0.4f;

            frameManager.leftTriggerHotbar.bShouldDraw = false;
            frameManager.rightTriggerHotbar.bShouldDraw = false;
            frameManager.bothTriggerHotbar.bShouldDraw = false;

            if (bLTrigger && bRTrigger)
            {
                frameManager.bothTriggerHotbar.bShouldDraw = true;
                activeGamepadHotbar = frameManager.bothTriggerHotbar;
            }
            else if (bLTrigger)
            {
                frameManager.leftTriggerHotbar.bShouldDraw = true;
                activeGamepadHotbar = frameManager.leftTriggerHotbar;
            }
            else if (bRTrigger)
            {
                frameManager.rightTriggerHotbar.bShouldDraw = true;
                activeGamepadHotbar = frameManager.rightTriggerHotbar;
            }

            bool bUsedFaceButton = false;
            // With a hotbar showing, each face button pressed this frame does one thing. In
            // select-power mode it assigns the highlighted power. In masteries mode it assigns the
            // selected perk's power, or plays a failure sound if the perk is passive. Otherwise,
            // with at least 100 AP, it uses the slot. Any pressed face button is consumed even
            // when nothing happens, e.g. below 100 AP, and in masteries mode the buttons are
            // consumed even when none was pressed.
            if (activeGamepadHotbar != null)
            {
                dmHero hero = game.dungeonMans;
                if (game.bShowMasteriesMode)
                {
                    bUsedFaceButton = true;
                }
                for (int i = 0; i < 4; ++i)
                {
                    if (faceButtonState[i])
                    {
                        if (game.bSelectPowerMode)
                        {
                            HandleGamepadSelectPowerInput(simulatedInput);
                            bUsedFaceButton = true;
                        }
                        else if (game.bShowMasteriesMode && gamepad_perkCurrentlySelectedInMasteriesPanel != null &&
                            gamepad_perkCurrentlySelectedInMasteriesPanel.strGrantedPowers != null &&
                            gamepad_perkCurrentlySelectedInMasteriesPanel.strGrantedPowers.Count > 0 &&
                            !string.IsNullOrEmpty(gamepad_perkCurrentlySelectedInMasteriesPanel.strPowerOnIconDrag))
                        {
                            if (!gamepad_perkCurrentlySelectedInMasteriesPanel.bPassive)
                            {
                                dmSpecialPower selectedPower = hero.specialPowers.Find(power => power.ArchetypeName == gamepad_perkCurrentlySelectedInMasteriesPanel.strPowerOnIconDrag);
                                if (selectedPower != null)
                                {
                                    activeGamepadHotbar.AssignHotbarableToButton(i, selectedPower);
                                    dmAudio.PlayUIFX("ui_confirm");
                                }
                            }
                            else
                            {
                                dmAudio.PlayUIFX("ui_failure");
                            }
                        }
                        else if (hero != null && hero.iCurrentAP >= 100)
                        {
                            // When a power is already chambered, pressing the slot that holds that
                            // same power confirms it with Select, and any other slot activates
                            // normally. The slot's archetype is first passed through the power's
                            // precondition-modify script, if it has one, since that script may
                            // name a different power.
                            if (hero.chamberedSpecialPower != null)
                            {
                                string archetypeName = activeGamepadHotbar.GetFaceButtonArchetype(i);
                                if (!string.IsNullOrEmpty(archetypeName) && game.CheckExistsGenerationData(archetypeName))
                                {
                                    dmSpecialPower power = game.GetNewGenerationDataArchetype(archetypeName) as dmSpecialPower;
                                    string powerName = power.ArchetypeName;

                                    if (!String.IsNullOrEmpty(power.strPreconditionModifyPowerScript))
                                    {
                                        object[] param = new object[] { game.dungeonMans };
                                        // The script is a public method of dmSpecialPower named
                                        // "dmscript_" plus the script field. It is found by
                                        // reflection and invoked on the new power with the hero as
                                        // its only argument; a non-empty string result replaces
                                        // the name compared below.
                                        string modName = typeof(dmSpecialPower).GetMethod("dmscript_" + power.strPreconditionModifyPowerScript).Invoke(power, param) as string;

                                        if (!String.IsNullOrEmpty(modName))
                                        {
                                            powerName = modName;
                                        }
                                    }

                                    if (hero.chamberedSpecialPower.ArchetypeName == powerName)
                                    {
                                        ExecutedActions.Add(ActionButton.Select);
                                    }
                                    else
                                    {
                                        activeGamepadHotbar.ActivateButton(i);
                                    }
                                }
                            }
                            else
                            {
                                activeGamepadHotbar.ActivateButton(i);
                            }
                        }
                        bUsedFaceButton = true;
                    }
                }
            }

            // Consuming a face button blocks stick actions for 0.1 and skips every later stage
            // this frame.
            if (bUsedFaceButton)
            {
                this.stickMovementDelayTimer = 0.1;
                return;
            }

            // While any menu, dialog or special UI mode, the player-died sequence, or a scroll box
            // is active, the pad only navigates. The stick emits one directional action per 0.2
            // cooldown. With no trigger hotbar showing, A emits Enter and Select (cooldown 0.5)
            // and B emits Close (cooldown 0.3). A and B are checked as held rather than newly
            // pressed, so holding them repeats after each cooldown.
            if (game.bGameMenuIsOpen || game.bShowMainMenu || game.bDialogBoxMode || game.bShowMasteriesMode || 
                game.bSelectPowerMode || game.bShopMode || game.bArmoryMode || 
                game.bSpendProofsMode || game.bContextMenuOpen || game.bOptionsMode || 
                game.bSelectInventoryItemForEffectMode || 
                game.bPay2LoseMenuMode || game.bShowPetMenuMode || game.bMuseumItemMode ||
                game.bMonsterKnowledgeMuseumMode || game.bCartographyDeskMode || game.bMoveShardsMode ||
                game.bRenownItemUIMode || game.bDrawDeathLog || game.bDrawFullCombatLog ||
                game.bShowPetChromificationMode || game.currentSongAndDance == SongAndDanceType.player_died || 
                game.theRenderer.activeScrollboxes.Count > 0)
            {
                bHideGamepadIcon = true;
                if (stickMovementDelayTimer > 0)
                {
                    return;
                }

                if (simulatedInput != ActionButton.NoAction)
                {
                    MovementQueue.Clear();
                    ExecutedActions.Add(simulatedInput);
                    this.stickMovementDelayTimer = 0.2;
                    HideMouse();
                }
                if (activeGamepadHotbar == null)
                {
                    if (currentGamepadState.Buttons.A == ButtonState.Pressed)
                    {
                        ExecutedActions.Add(ActionButton.Enter);
                        ExecutedActions.Add(ActionButton.Select);
                        this.stickMovementDelayTimer = 0.5;
                        HideMouse();
                    }
                    else if (currentGamepadState.Buttons.B == ButtonState.Pressed)
                    {
                        ExecutedActions.Add(ActionButton.Close);
                        this.stickMovementDelayTimer = 0.3;
                        HideMouse();
                    }
                }
                // Holding the right shoulder quarters the cooldown on every frame it is held, e.g.
                // 0.5 becomes 0.125 at once, so held navigation speeds up.
                if(currentGamepadState.Buttons.RightShoulder == ButtonState.Pressed)
                {
                    stickMovementDelayTimer *= 0.25;
                }
                return;
            }

            // In the world, X and A fire only on the press edge, and A is ignored on a frame when
            // the stick moved.
            if (currentGamepadState.Buttons.X == ButtonState.Pressed)
            {
                if (previousGamepadState.Buttons.X == ButtonState.Released)
                {
                    ExecutedActions.Add(ActionButton.RangedTarget);
                }
            }
            if (currentGamepadState.Buttons.A == ButtonState.Pressed)
            {
                if (previousGamepadState.Buttons.A == ButtonState.Released && !bHeyWeMovedTheSticksThisTurn)
                {
                    ExecutedActions.Add(ActionButton.EnterArea);
                    ExecutedActions.Add(ActionButton.GamepadSmartAttack);
                }
            }

            // In targeting mode the stick moves the target every 0.12. It sends target-hop actions
            // when ShouldDoTargetHopping is true and Q-movement is off, and plain directions
            // otherwise. B cancels and A confirms, each with a 0.1 cooldown, but only while no
            // trigger hotbar is showing.
            if (game.bTargetingMode)
            {
                if (stickMovementDelayTimer <= 0)
                {
                    if (game.ShouldDoTargetHopping() && !game.option_enableQMovement)
                        ExecutedActions.Add(gamepadTargetInput);
                    else
                        ExecutedActions.Add(simulatedInput);

                    this.stickMovementDelayTimer = 0.12;
                    if (activeGamepadHotbar == null)
                    {
                        if (currentGamepadState.Buttons.B == ButtonState.Pressed)
                        {
                            ExecutedActions.Add(ActionButton.Close);
                            this.stickMovementDelayTimer = 0.1;
                            HideMouse();
                        }
                        else if (currentGamepadState.Buttons.A == ButtonState.Pressed)
                        {
                            ExecutedActions.Add(ActionButton.Enter);
                            ExecutedActions.Add(ActionButton.Select);
                            this.stickMovementDelayTimer = 0.1;
                            HideMouse();
                        }
                    }
                }
            }
            else
            {
                // Out of targeting, the stick moves the hero only while the run button (A or W) is
                // held. Example: hold A and push right. On the first frame movementButtonTimer is
                // small and the cooldown is 0, so Right is sent once with a 0.4 cooldown. Nothing
                // more is sent until the timer passes 0.4, after which Right is sent every frame
                // in run mode. Releasing the button zeroes both timers.
                if (GamepadRunButtonIsDown())
                {
                    movementButtonTimer += game.GameUpdateFrameDeltaTime;
                }
                else
                {
                    movementButtonTimer = 0.0;
                    stickMovementDelayTimer = 0.0;
                }

                // Wait from a left-stick click bypasses the run-button requirement.
                if (simulatedInput == ActionButton.Wait)
                {
                    ExecutedActions.Add(simulatedInput);
                }
                else
                {
                    if (movementButtonTimer > 0.0 && simulatedInput != ActionButton.NoAction)
                    {
                        // A timer of exactly 0.4 matches neither branch, so nothing is sent on
                        // that frame.
                        if (movementButtonTimer < 0.4 && stickMovementDelayTimer <= 0.0)
                        {
                            MovementQueue.Clear();
                            ExecutedActions.Add(simulatedInput);
                            this.stickMovementDelayTimer = 0.4;
                        }
                        else if (movementButtonTimer > 0.4)
                        {
                            bGamepadRunMode = true;
                            MovementQueue.Clear();
                            ExecutedActions.Add(simulatedInput);
                        }
                    }
                }



            }
            // Facing follows the stick's X outside targeting, and the targeting icon's side of the
            // hero inside it. Equal X, or a stick inside the deadzone, keeps the current facing.
            if (bHeroExists)
            {
                if (!game.bTargetingMode)
                {
                    if (currentDirection.X > fGamepadDeadzone)
                    {
                        game.dungeonMans.bFacingRight = true;
                    }
                    else if (currentDirection.X < fGamepadDeadzone * -1)
                    {
                        game.dungeonMans.bFacingRight = false;
                    }
                }
                else
                {
                    if (game.targetingIcon != null)
                    {
                        LocValue heroLoc = game.dungeonMans.Location;
                        if (heroLoc.X < game.targetingIcon.Location.X)
                        {
                            game.dungeonMans.bFacingRight = true;
                        }
                        else if (heroLoc.X > game.targetingIcon.Location.X)
                        {
                            game.dungeonMans.bFacingRight = false;
                        }
                    }
                }
            }

            // This test is radial, while the direction bands are per axis, so a stick at (0.15,
            // 0.15), length about 0.21, hides the mouse here although it chose no direction. The
            // gamepad icon stays visible outside targeting and is hidden inside it.
            if (currentDirection.LengthSquared() > fGamepadDeadzone * fGamepadDeadzone)
            {
                HideMouse();
                this.bHideGamepadIcon = game.bTargetingMode;
                if (bHeroExists)
                    vGamepadMoveLoc = game.dungeonMans.GetWorldPosition() + dmUtilities.GetVectorFromCompassDirection(bestCompassDirection);
            }
            else
            {
                this.bHideGamepadIcon = true;
            }
        }

        /// <summary>
        /// A held keyboard W counts the same as a held A button.
        /// </summary>
        public bool GamepadRunButtonIsDown()
        {
            return currentGamepadState.Buttons.A == ButtonState.Pressed || PressedKeys.Contains(Keys.W);
        }

        /// <summary>
        /// Setting the timer to -1 means a still-held run button must accumulate past zero before
        /// the hero steps again; releasing the button resets it to 0.
        /// </summary>
        public void CancelGamepadRunModeBecauseEnemies()
        {
            this.bGamepadRunMode = false;
            this.movementButtonTimer = -1;
        }

        public bool IsMouseInIDMode()
        {
            if (this.mouseButton_left.action == MouseActionState.identify || this.mouseButton_left.action == MouseActionState.identify_blocked)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reads the mouse again and compares against previousMouseState, the state saved at the
        /// end of the last processed mouse update. Only the sign of the change is returned, so
        /// several notches in one frame count as one.
        /// </summary>
        public int GetMouseWheelDeltaThisFrame()
        {
            currentMouseState = Mouse.GetState();

            iMouseWheelDelta = 0;
            if (currentMouseState.ScrollWheelValue > previousMouseState.ScrollWheelValue)
            {
                iMouseWheelDelta = 1;
            }
            else if (currentMouseState.ScrollWheelValue < previousMouseState.ScrollWheelValue)
            {
                iMouseWheelDelta = -1;
            }
            return iMouseWheelDelta;
        }

        /// <summary>
        /// Processes the mouse for one frame. Wheel and extra buttons become bound actions, the raw
        /// position is scaled into window units, and hover changes and scrolling go to UI frames.
        /// Press and release edges drive click handling, and a held left button turns its action
        /// into game actions. Edit mode hands the states to the editor and returns; a disabled
        /// mouse or an inactive window also return early, all before previousMouseState is updated.
        /// </summary>
        private void UpdateMouseInformation(GameTime gameTime)
        {
            mouseLocWhenHiddenThisFrame = Vector2.Zero;
            dmGame gameInst = dmUtilities.theGame;
            bool bIsActive = gameInst.IsActive;


            if (gameInst.InEditMode() && bIsActive)
            {
                gameInst.EditMode_HandleMouseInput(ref currentMouseState, ref previousMouseState);
                return;
            }

            // The main tooltip is created here on first use, so code that reads it may find null
            // before this point runs.
            if (gameInst.mainTooltip == null)
                gameInst.mainTooltip = new ui_tooltip();

            if (gameInst.option_disableMouse)
            {
                this.HideMouse();
                return;
            }

            // An inactive window stops before the mouse is read, so previousMouseState keeps the
            // last active frame's state and the first active frame compares against it.
            if (!bIsActive)
                return;

            currentMouseState = Mouse.GetState();


            iMouseWheelDelta = GetMouseWheelDeltaThisFrame();
            // Only one of wheel, middle, X1 and X2 is handled per frame, with the wheel first. A
            // wheel turn adds both the user-bound action and the generic wheel action. Comparing
            // with 0 tests for ButtonState.Released.
            if (iMouseWheelDelta == 1)
            {
                ExecutedActions.Add(action_mwheel_up);
                ExecutedActions.Add(ActionButton.MouseWheel_Up);
            }
            else if (iMouseWheelDelta == -1)
            {
                ExecutedActions.Add(action_mwheel_down);
                ExecutedActions.Add(ActionButton.MouseWheel_Down);
            }
            else if (this.currentMouseState.MiddleButton == ButtonState.Pressed && this.previousMouseState.MiddleButton == 0)
            {
                ExecutedActions.Add(action_mouse3);
            }
            else if (this.currentMouseState.XButton1 == ButtonState.Pressed && this.previousMouseState.XButton1 == 0)
            {
                ExecutedActions.Add(action_mouse4);
            }
            else if (this.currentMouseState.XButton2 == ButtonState.Pressed && this.previousMouseState.XButton2 == 0)
            {
                ExecutedActions.Add(action_mouse5);
            }

            bool bMouseOverMoveableTile = false;

            WorldTile mouseTile = null;
            // True only when the cursor's tile is the hero's own tile; it is cleared below if the
            // cursor moved this frame.
            if (gameInst.theCurrentLevel != null && gameInst.dungeonMans != null)
            {
                mouseTile = gameInst.theCurrentLevel.GetTile(gameInst.theRenderer.GetLocValueFromScreenCoordinates(this.vMousePosition));
                WorldTile heroTile = gameInst.theCurrentLevel.GetTile(gameInst.dungeonMans.Location);
                if (mouseTile == heroTile)
                {
                    bMouseOverMoveableTile = true;
                }
            }
            // Counts the icon freeze down; hovering the hero's tile ends it at once so the icon
            // can update there.
            if (mouseFreezeIconTimer > 0.0)
            {
                mouseFreezeIconTimer -= gameInst.GameUpdateFrameDeltaTime;
                if (bMouseOverMoveableTile)
                {
                    mouseFreezeIconTimer = 0.0;
                }
            }

            // Ratio of the renderer window size to the back-buffer viewport. Example: fWindowXSize
            // 1920 with a viewport 1280 wide gives 1.5, so a raw x of 640 becomes 960.
            float clientWindowToScreenXRatio = gameInst.theRenderer.fWindowXSize / gameInst.GraphicsDevice.Viewport.Width;
            float clientWindowToScreenYRatio = gameInst.theRenderer.fWindowYSize / gameInst.GraphicsDevice.Viewport.Height;

            Vector2 cachedMousePosition = new Microsoft.Xna.Framework.Vector2(currentMouseState.X, currentMouseState.Y);
            cachedMousePosition.X *= clientWindowToScreenXRatio;
            cachedMousePosition.Y *= clientWindowToScreenYRatio;

            // A hidden cursor shows again only when the scaled position actually changes, which
            // also hides the gamepad marker; otherwise it stays hidden after keyboard or gamepad
            // use.
            if (this.bHideMouse && !gameInst.option_disableMouse)
            {
                if (this.vMousePosition != cachedMousePosition)
                {
                    ShowMouse();
                    bHideGamepadIcon = true;
                }
            }

            // The hero-tile checks below apply only on frames in which the cursor stayed still.
            if (vMousePosition != cachedMousePosition)
            {
                bMouseOverMoveableTile = false;
            }

            vMousePosition = cachedMousePosition;

            // The tooltip sits 16 px to the right of the cursor, with its Y capped at the window
            // height minus 500; e.g. a window 1080 high caps Y at 580.
            if (!this.bHideMouse)
            {
                if (gameInst.mainTooltip != null)
                {
                    gameInst.mainTooltip.vScreenLoc = this.vMousePosition;
                    gameInst.mainTooltip.vScreenLoc.X += 16;

                    if (gameInst.mainTooltip.vScreenLoc.Y > gameInst.theRenderer.fWindowYSize - 500)
                    {
                        gameInst.mainTooltip.vScreenLoc.Y = gameInst.theRenderer.fWindowYSize - 500;
                    }
                }
            }

            // On a hover change, the old frame's OnMouseOverEnd runs before the new frame's
            // OnMouseOverStart.
            ui_mouseFrame oldFrame = this.activeMouseFrame;

            this.activeMouseFrame = gameInst.theUIFrames.GetFrameForPosition(this.vMousePosition);
            if (oldFrame != this.activeMouseFrame)
            {
                if (oldFrame != null)
                {
                    oldFrame.OnMouseOverEnd();
                }
                if (this.activeMouseFrame != null)
                {
                    this.activeMouseFrame.OnMouseOverStart();
                }
            }

            if (this.activeMouseFrame == null)
            {
                gameInst.ClearTooltip();
            }

            // The hovered frame gets the raw wheel difference, not the ±1 sign used for bound
            // actions.
            if (currentMouseState.ScrollWheelValue != previousMouseState.ScrollWheelValue)
            {
                if (this.activeMouseFrame != null)
                {
                    this.activeMouseFrame.OnScrollWheel(currentMouseState.ScrollWheelValue - previousMouseState.ScrollWheelValue);
                }
            }

            this.bMouseButtonReleasedThisFrame = false;

            #region RBUTTONSTUFF
            // A right press edge latches bDown and requests the context menu. On release, if a
            // click frame was recorded, that frame gets OnClick(1) when it is still hovered, and
            // the hovered frame gets OnMouseUp(1). Releasing over no frame drops any held ID and
            // resets the right action.
            if (!this.mouseButton_right.bDown && currentMouseState.RightButton == ButtonState.Pressed && previousMouseState.RightButton == ButtonState.Released)
            {
                this.mouseButton_right.bDown = true;
                ExecutedActions.Add(ActionButton.ContextMenu_ViaRClick);
            }
            else if (this.mouseButton_right.bDown && currentMouseState.RightButton == ButtonState.Released)
            {
                this.bMouseButtonReleasedThisFrame = true;
                this.mouseButton_right.bDown = false;
                if (this.mouseButton_right.clickFrame != null)
                {
                    if (this.mouseButton_right.clickFrame == this.activeMouseFrame)
                    {
                        this.mouseButton_right.clickFrame.OnClick(1);
                    }
                    if (this.activeMouseFrame != null)
                    {
                        this.activeMouseFrame.OnMouseUp(1);
                    }
                    else
                    {
                        this.mouseHeldArchetypeOrID = null;
                        this.mouseButton_right.action = MouseActionState.uipointer;
                    }
                }
                this.mouseButton_right.clickFrame = null;
                this.mouseDownFrameID = null;
            }
            #endregion

            #region LBUTTONSTUFF
            // The left press records the hovered frame; its OnMouseDown is skipped while Shift is
            // held.
            if (!this.mouseButton_left.bDown && currentMouseState.LeftButton == ButtonState.Pressed && previousMouseState.LeftButton == ButtonState.Released)
            {
                this.mouseButton_left.bDown = true;
                this.mouseButton_left.clickFrame = this.activeMouseFrame;
                if (this.mouseButton_left.clickFrame != null && !bShiftIsDown)
                {
                    this.mouseButton_left.clickFrame.OnMouseDown(0);
                }
            }
            else if (this.mouseButton_left.bDown && currentMouseState.LeftButton == ButtonState.Released)
            {
                this.mouseButton_left.bDown = false;
                this.bMouseButtonReleasedThisFrame = true;
                if (this.mouseButton_left.clickFrame != null)
                {
                    if (this.mouseButton_left.clickFrame == this.activeMouseFrame)
                    {
                        if (this.InDragItemMode())
                        {
                            this.activeMouseFrame.OnMouseUp(0);
                        }
                        else
                        {
                            this.mouseButton_left.clickFrame.OnClick(0);
                        }
                    }
                    if (this.activeMouseFrame != null)
                    {
                        this.activeMouseFrame.OnMouseUp(0);
                    }
                    else
                    {
                        if (this.mouseHeldHotbarable != null)
                        {
                            this.mouseHeldHotbarable.OnDroppedByMouseIntoNothing();
                        }

                        this.StopMouseDragItemMode();
                        this.mouseButton_left.action = MouseActionState.uipointer;
                    }

                }
                this.mouseButton_left.clickFrame = null;
                this.mouseDownFrameID = null;
            }
            #endregion

            // While the left button stays latched, its action runs each frame. Move and
            // swap_position keep sending MouseTakeStep every frame, so holding the button walks.
            // Every other case clears bDown after one action, which also skips release handling
            // for that press, because the release test needs bDown.
            if (gameInst.IsActive)
            {
                if (this.mouseButton_left.bDown)
                {
                    // A held button clears a mouse-look targeting icon.
                    if (gameInst.dungeonMans != null && gameInst.dungeonMans.targetReason == TargetingReason.TR_MouseLook)
                        gameInst.RemoveTargetingIcon();

                    switch (this.mouseButton_left.action)
                    {
                        case MouseActionState.look:
                            break;
                        case MouseActionState.swap_position:
                        case MouseActionState.move:
                            {
                                // No step is taken while Shift is held or while the still cursor
                                // rests on the hero's tile; each step freezes the icon for 0.2.
                                if (!bMouseOverMoveableTile && !bShiftIsDown)
                                {
                                    ExecutedActions.Add(ActionButton.MouseTakeStep);
                                    mouseFreezeIconTimer = 0.2;
                                }
                            }
                            break;
                        case MouseActionState.onestep:
                            {
                                if (!bShiftIsDown)
                                {
                                    ExecutedActions.Add(ActionButton.MouseTakeStep);
                                    mouseFreezeIconTimer = 0.2;
                                }
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        // With Shift held over the tile holding the active pet, this opens the pet
                        // menu instead of stepping.
                        case MouseActionState.jibba:
                            {
                                bool bPetMenu = false;

                                dmPetBird activePet = gameInst.dungeonMans.GetActivePet();
                                if (mouseTile != null && mouseTile.ContainsObject(activePet) && bShiftIsDown)
                                {
                                    dmUtilities.theGame.bShowPetMenuMode = true;
                                    dmPetMenu.SetBird(activePet);

                                    dmAudio.PlayUIFX("open_dialog");
                                    bPetMenu = true;
                                }
                                if (!bShiftIsDown && !bPetMenu)
                                {
                                    ExecutedActions.Add(ActionButton.MouseTakeStep);
                                    mouseFreezeIconTimer = 0.2;
                                }
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        case MouseActionState.melee:
                            {
                                ExecutedActions.Add(ActionButton.MouseAttackMelee);
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        case MouseActionState.ranged:
                            {
                                if (gameInst.dungeonMans.CanRangedAttack())
                                {
                                    ExecutedActions.Add(ActionButton.MouseAttackRanged);
                                }
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        case MouseActionState.useskill:
                            {
                                ExecutedActions.Add(ActionButton.MouseExecuteSkill);
                                this.mouseButton_left.action = MouseActionState.move;
                                this.mouseButton_left.bDown = false;
                                gameInst.dungeonMans.targetReason = TargetingReason.TR_None;
                                gameInst.strTargetingReason = "";
                            }
                            break;
                        // Uses the fixed power "sp_bolt_of_cyriro" and then behaves like useskill:
                        // the left action returns to move and the targeting reason is cleared.
                        case MouseActionState.wizard_staff_ranged:
                            {
                                gameInst.TryUsingHeroPower("sp_bolt_of_cyriro");
                                ExecutedActions.Add(ActionButton.MouseExecuteSkill);
                                this.mouseButton_left.action = MouseActionState.move;
                                this.mouseButton_left.bDown = false;
                                gameInst.dungeonMans.targetReason = TargetingReason.TR_None;
                                gameInst.strTargetingReason = "";
                            }
                            break;
                        case MouseActionState.spell:
                            {
                                if (gameInst.dungeonMans.CanRangedAttack())
                                {
                                    ExecutedActions.Add(ActionButton.MouseAttackRanged);
                                }
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        case MouseActionState.entergateway:
                            {
                                ExecutedActions.Add(ActionButton.EnterArea);
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        case MouseActionState.wait:
                            {
                                ExecutedActions.Add(ActionButton.Wait);
                                this.mouseButton_left.bDown = false;
                                dmAudio.PlayFX("footstep_human_generic");
                            }
                            break;
                        case MouseActionState.identify:
                            {
                                ExecutedActions.Add(ActionButton.IdentifySelectedItem);
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        case MouseActionState.identify_blocked:
                            {
                                ExecutedActions.Add(ActionButton.IdentifySelectedItem);
                                this.mouseButton_left.bDown = false;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // A still cursor over the hero's tile, with no UI frame hovered and masteries
                // closed, releases the latch, so held walking stops there.
                if (bMouseOverMoveableTile && !gameInst.bShowMasteriesMode && activeMouseFrame == null)
                {
                    this.mouseButton_left.bDown = false;
                }
            }
            // Reached only when no early return happened, so the next frame's edge tests compare
            // against this frame.
            previousMouseState = currentMouseState;
        }

        /// <summary>
        /// Set by ClearQueuedMovement and consumed by BeginHeroTurn.
        /// </summary>
        public bool bForceClearedMovementAtStartOfHeroTurn = false;

        public ui_textbox activeTextbox;

        /// <summary>
        /// Builds one frame of input, and the order matters. The key snapshot and modifier flags
        /// come first so the mouse and gamepad handlers see them. ExecutedActions is cleared before
        /// those handlers add to it. Key transitions are computed after the gamepad handler, so
        /// numpad keys it removed from PressedKeys never reach bindings.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            currentKeyState = Keyboard.GetState(PlayerIndex.One);
            Keys[] pressedKeys = currentKeyState.GetPressedKeys();

            PressedKeys.Clear();
            foreach (Keys key in pressedKeys)
            {
                //i hate these bad keys
                if (key == Keys.None || key == Keys.Zoom || key == Keys.OemAuto || key == Keys.OemCopy ||
                   key == Keys.Attn || key == Keys.ChatPadGreen || key == Keys.ChatPadOrange)
                {
                    continue;
                }


                PressedKeys.Add(key);
            }

            KeyPressedList.Clear();
            KeyReleasedList.Clear();
            ExecutedActions.Clear();

            bShiftIsDown = PressedKeys.Contains(Keys.LeftShift) || PressedKeys.Contains(Keys.RightShift);
            bCtrlIsDown = PressedKeys.Contains(Keys.LeftControl) || PressedKeys.Contains(Keys.RightControl);
            bAltIsDown = PressedKeys.Contains(Keys.LeftAlt) || PressedKeys.Contains(Keys.RightAlt);

            this.UpdateMouseInformation(gameTime);
            this.UpdateGamepadInformation(gameTime);

            // A newly pressed key is reported once and given the initial 250 ms repeat delay; a
            // released key loses its repeat entry.
            foreach (Keys key in PressedKeys)
            {
                if (!this.PreviousPressedKeys.Contains(key))
                {
                    this.KeyPressedList.Add(key);
                    this.KeyRepeatTable.Add(key, this.dButtonRepeatDelay);
                }
            }

            foreach (Keys key in PreviousPressedKeys)
            {
                if (!this.PressedKeys.Contains(key))
                {
                    this.KeyReleasedList.Add(key);
                    this.KeyRepeatTable.Remove(key);
                }
            }

            double ellapsedTime = gameTime.ElapsedGameTime.TotalMilliseconds;

            Dictionary<Keys, double>.KeyCollection keyList = KeyRepeatTable.Keys;
            // The key set is copied because entries are updated or removed inside the loop, which
            // a live enumeration of the dictionary does not allow.
            List<Keys> keyCopy = new List<Keys>();

            foreach (Keys key in keyList)
            {
                keyCopy.Add(key);
            }

            // Repeat timing, e.g. at 16.7 ms per frame: a key pressed with 250 has 233.3 left
            // after the same frame. About 14 frames later the value drops below zero, the key is
            // reported again and 30 is added. A frame longer than 90 ms, three repeat periods,
            // resets the value to 30, so a stall yields one repeat instead of a repeat on every
            // following frame while the value catches up.
            for (int i = keyCopy.Count - 1; i >= 0; --i)
            {
                Keys key = keyCopy[i];
                if (PressedKeys.Contains(key))
                {
                    double value = KeyRepeatTable[key];
                    value -= (ellapsedTime);
                    if (value < 0.0)
                    {
                        KeyPressedList.Add(key);
                        if (ellapsedTime > dButtonRepeatRate * 3.0)
                        {
                            value = 0.0;
                        }
                        KeyRepeatTable[key] = value + this.dButtonRepeatRate;
                    }
                    else
                    {
                        KeyRepeatTable[key] = value;
                    }
                }
                else
                {
                    KeyRepeatTable.Remove(key);
                }
            }
            List<ActionButton> checkList = new List<ActionButton>();
            // Each reported key with bindings hides the mouse and the gamepad marker, then fires
            // bindings by these rules. A binding flagged multiModifiersOK fires whatever modifiers
            // are held. On a key with several bindings, Shift, Ctrl and Alt must match exactly. A
            // key's only binding fires with any modifiers if it needs none, but must match exactly
            // if it needs some. Example: with DropItem alone on Q, Shift+Q still drops; with
            // ToggleFullCombatLog alone on Ctrl+L, plain L fires nothing. Actions already listed
            // are not added twice.
            foreach (Keys key in KeyPressedList)
            {
                if (ActionKeyBindsMapping.ContainsKey(key))
                {
                    this.HideMouse();
                    bHideGamepadIcon = true;
                    List<KeyBinding> BindList = ActionKeyBindsMapping[key];
                    foreach (KeyBinding bind in BindList)
                    {
                        if (!bind.multiModifiersOK)
                        {
                            if (BindList.Count > 1)
                            {
                                if (bind.bShifted != bShiftIsDown ||
                                   bind.bControl != bCtrlIsDown)
                                {
                                    continue;
                                }
                                if (bind.bAlt != bAltIsDown)
                                {
                                    continue;
                                }
                            }
                            else if (bind.bShifted || bind.bControl || bind.bAlt)
                            {
                                if (bind.bShifted != bShiftIsDown ||
                                bind.bControl != bCtrlIsDown ||
                                bind.bAlt != bAltIsDown)
                                {
                                    continue;
                                }
                            }
                        }
                        foreach (ActionButton action in bind.BoundActions)
                        {
                            if (!ExecutedActions.Contains(action))
                            {
                                ExecutedActions.Add(action);
                            }
                        }
                    }
                }
            }

            if (this.ExecutedActions.Contains(ActionButton.Up) ||
               this.ExecutedActions.Contains(ActionButton.Down) ||
               this.ExecutedActions.Contains(ActionButton.Left) ||
               this.ExecutedActions.Contains(ActionButton.Right) ||
               this.ExecutedActions.Contains(ActionButton.UpRight) ||
               this.ExecutedActions.Contains(ActionButton.DownRight) ||
               this.ExecutedActions.Contains(ActionButton.DownLeft) ||
               this.ExecutedActions.Contains(ActionButton.UpLeft))
            {
                this.bMovementKeysPressed = true;
            }
            else
            {
                this.bMovementKeysPressed = false;
            }

            // The current keys become next frame's previous keys; they are copied because
            // PressedKeys is cleared and refilled next frame.
            this.previousKeyState = this.currentKeyState;

            PreviousPressedKeys.Clear();
            foreach (Keys key in PressedKeys)
            {
                PreviousPressedKeys.Add(key);
            }

            // In edit mode the editor gets keyboard input after the normal bindings have been
            // resolved.
            if (dmUtilities.theGame.InEditMode())
            {
                dmUtilities.theGame.EditMode_HandleKeyboardInput();
            }
        }

        /// <summary>
        /// The ID cursor is the blocked variant when the hero carries no item of archetype
        /// "scroll_identify"; with either state, a click sends IdentifySelectedItem.
        /// </summary>
        public void SetMouseToIDMode()
        {
            if (dmUtilities.theGame.dungeonMans.GetItemInInventoryOfThisArchetype("scroll_identify") != null)
            {
                this.mouseButton_left.action = MouseActionState.identify;
            }
            else
            {
                this.mouseButton_left.action = MouseActionState.identify_blocked;
            }
        }

        public void SetMouseToUIPointer()
        {
            this.mouseButton_left.action = MouseActionState.uipointer;
        }
        public bool IsActiveFrame(ui_mouseFrame frame)
        {
            if (!bHideMouse && frame == this.activeMouseFrame)
            {
                return true;
            }
            return false;
        }

        public void ClearActiveFrame()
        {
            this.activeMouseFrame = null;
        }

        /// <summary>
        /// Returns the item of the hovered drag-and-drop frame, or null while the cursor is hidden
        /// or hovering any other kind of frame.
        /// </summary>
        public dmItem GetItemInActiveFrame()
        {
            if (this.bHideMouse)
            {
                return null;
            }
            ui_mouseFrame_DragAndDrop dragFrame = this.activeMouseFrame as ui_mouseFrame_DragAndDrop;
            if (dragFrame == null)
            {
                return null;
            }
            return dragFrame.containedItem;
        }


        /// <summary>
        /// Empties the movement queue and, unless dragging or pointing at UI, releases the
        /// left-button latch so held-click walking stops. The flag makes BeginHeroTurn empty the
        /// queue once more.
        /// </summary>
        public void ClearQueuedMovement()
        {
            this.MovementQueue.Clear();
            if (this.mouseButton_left.action != MouseActionState.dragobject && this.mouseButton_left.action != MouseActionState.uipointer)
            {
                this.mouseButton_left.bDown = false;
            }
            this.bForceClearedMovementAtStartOfHeroTurn = true;
        }

        public void BeginHeroTurn()
        {
            if (bForceClearedMovementAtStartOfHeroTurn)
            {
                this.MovementQueue.Clear();
                bForceClearedMovementAtStartOfHeroTurn = false;
            }
        }

        /// <summary>
        /// Picks a direction from the hero toward the cursor. If the cursor's tile is one of the
        /// hero's neighbours, that neighbour's direction is used; otherwise it is the direction of
        /// the normalized screen vector from the hero to the cursor. The loop walks
        /// CompassDirection values from CD_N up to CD_MAX, so it relies on that declaration order.
        /// With no current level the result is Up.
        /// </summary>
        public ActionButton GetBestMoveActionFromMouse()
        {
            dmGame gameInst = dmUtilities.theGame;
            wgWorldData level = gameInst.theCurrentLevel;
            CompassDirection bestMoveDirection = CompassDirection.CD_N;
            ActionButton retButton = ActionButton.NoAction;

            if (level != null)
            {
                WorldTile heroLoc = level.GetTile(gameInst.dungeonMans.Location);
                LocValue mouseLocVal = gameInst.theRenderer.GetLocValueFromScreenCoordinates(vMousePosition);
                WorldTile mouseTile = level.GetTile(mouseLocVal);

                bestMoveDirection = CompassDirection.CD_N;
                for (; bestMoveDirection < CompassDirection.CD_MAX; ++bestMoveDirection)
                {
                    if (level.GetTileNeighbor(heroLoc, bestMoveDirection) == mouseTile)
                    {
                        break;
                    }
                }
            }
            if (bestMoveDirection == CompassDirection.CD_MAX)
            {
                Vector2 heroScreenLoc = gameInst.theRenderer.GetScreenSpaceFromWorldLocation(gameInst.dungeonMans);
                Vector2 ret = vMousePosition - heroScreenLoc;
                ret.Normalize();
                bestMoveDirection = dmUtilities.GetDirectionFromNormalizedVector(ret);
            }
            switch (bestMoveDirection)
            {
                case CompassDirection.CD_N:
                    retButton = ActionButton.Up;
                    break;
                case CompassDirection.CD_NE:
                    retButton = ActionButton.UpRight;
                    break;
                case CompassDirection.CD_NW:
                    retButton = ActionButton.UpLeft;
                    break;
                case CompassDirection.CD_E:
                    retButton = ActionButton.Right;
                    break;
                case CompassDirection.CD_W:
                    retButton = ActionButton.Left;
                    break;
                case CompassDirection.CD_S:
                    retButton = ActionButton.Down;
                    break;
                case CompassDirection.CD_SE:
                    retButton = ActionButton.DownRight;
                    break;
                case CompassDirection.CD_SW:
                    retButton = ActionButton.DownLeft;
                    break;
                
            }
            return retButton;
        }


        public KeyboardState GetKeyState()
        {
            return currentKeyState;
        }

        /// <summary>
        /// Returns one typed character from KeyPressedList, so held keys auto-repeat, or '\0' when
        /// no key maps to one. Keys are tried in list order and the first that maps wins. Numpad
        /// digits ignore Shift. Punctuation and Space come from SpecialKeyValues and are shifted
        /// through ShiftedKeyValues, and other keys use their Keys value as a character code.
        /// Example: Shift with OemComma gives '&lt;', and Shift with D2 gives '@'.
        /// </summary>
        public char GetSingleCharacter()
        {
            char value = '\0';

            Keys[] pressedKeys = currentKeyState.GetPressedKeys();
            bool bShift = false;

            if (pressedKeys.Contains(Keys.LeftShift) || pressedKeys.Contains(Keys.RightShift))
            {
                bShift = true;
            }

            foreach (Keys key in this.KeyPressedList)
            {
                char inputChar = '\0';

                if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
                {
                    // In the Keys enumeration NumPad0 to NumPad9 have values 96 to 105, so NumPad7
                    // gives 103 - 96 = 7 and then the character '7'.
                    inputChar = ((int)key - 96).ToString()[0];
                    return inputChar;
                }

                inputChar = GetSpecialKeyValue(key);
                if (inputChar != '\0')
                {
                    if (bShift)
                    {
                        char shiftedValue = GetShiftedValue(inputChar);
                        if (shiftedValue != '\0')
                        {
                            return shiftedValue;
                        }
                        return inputChar;
                    }
                    else
                    {
                        return inputChar.ToString()[0];
                    }
                }

                // An enum's hash code is its numeric value. Keys.A to Keys.Z share codes with 'A'
                // to 'Z', and D0 to D9 with '0' to '9', so letters come out lower case unless
                // Shift is held; Caps Lock is not consulted.
                inputChar = (char)key.GetHashCode();
                if (Char.IsLetter(inputChar))
                {
                    if (!bShift)
                    {
                        return inputChar.ToString().ToLowerInvariant()[0];
                    }
                    else
                    {
                        return inputChar.ToString().ToUpperInvariant()[0];
                    }
                }

                if (Char.IsNumber(inputChar))
                {
                    if (bShift)
                    {
                        char shiftedValue = GetShiftedValue(inputChar);
                        if (shiftedValue != '\0')
                        {
                            return shiftedValue;
                        }
                        return inputChar;
                    }
                    else
                    {
                        return inputChar.ToString()[0];
                    }
                }

            }

            return value;
        }

        /// <summary>
        /// Returns '\0' for keys not in the table.
        /// </summary>
        private char GetSpecialKeyValue(Keys InputKey)
        {
            char value = '\0';

            if (SpecialKeyValues.ContainsKey(InputKey))
            {
                return SpecialKeyValues[InputKey];
            }
            return value;
        }

        /// <summary>
        /// Returns '\0' when the character has no shifted form, and callers then keep the unshifted
        /// character.
        /// </summary>
        private char GetShiftedValue(char Input)
        {
            char value = '\0';

            if (ShiftedKeyValues.ContainsKey(Input))
            {
                value = ShiftedKeyValues[Input];
            }

            return value;
        }

        #region GAMEPAD

        /// <summary>
        /// Set to 0.2 in InitKeybinds; used as a per-axis band for directions and as a radius for
        /// hiding the mouse.
        /// </summary>
        public float fGamepadDeadzone;

        /// <summary>
        /// The hero's world position plus the stick's compass vector, updated while the stick is
        /// outside the deadzone radius.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 vGamepadMoveLoc;

        public bool bGamepadRunMode;

        /// <summary>
        /// The trigger hotbar shown this frame, or null when no trigger is pulled; reset on each
        /// gamepad update.
        /// </summary>
        public ui_GamepadTriggerHotbar activeGamepadHotbar;

        public bool[] faceButtonState;

        #endregion GAMEPAD
        /// <summary>
        /// True when the stick chose a direction or a left-stick click produced Wait this frame; it
        /// stops the A button from also entering an area or attacking.
        /// </summary>
        public bool bHeyWeMovedTheSticksThisTurn;

        /// <summary>
        /// Runs a hotbar slot's contents. For items in targeting mode, only the item that began
        /// targeting can confirm the tile, and any other item gets a failure sound. In
        /// item-for-effect mode the item receives the effect; otherwise items act only while the
        /// game waits for a hero action. For powers, a second activation of the chambered power
        /// while targeting confirms the tile, and anything else records the power and tries to use
        /// it.
        /// </summary>
        public void HandleActivationOfHotbarable(IHotbarable hb, ui_mouseFrame button)
        {
            dmGame gameInstance = dmUtilities.theGame;

            dmItem asItem = hb as dmItem;
            if (asItem != null)
            {
                if (gameInstance.bTargetingMode)
                {
                    if (hotbarableInTargetingMode == hb)
                    {
                        // Targeting ends only when the tile selection succeeds and no power
                        // remains chambered; otherwise targeting mode stays on.
                        if (gameInstance.HandleTileSelection() && gameInstance.dungeonMans.chamberedSpecialPower == null)
                        {
                            gameInstance.RemoveTargetingIcon();
                            gameInstance.bUpdateWorldThisTick = true;
                            gameInstance.bTargetingMode = false;
                            hotbarableInTargetingMode = null;
                        }
                    }
                    else
                    {
                        dmAudio.PlayUIFX("ui_failure");
                    }
                }
                else if (gameInstance.bSelectInventoryItemForEffectMode)
                {
                    gameInstance.ExecuteEffectOnThisItem(asItem);
                }
                else
                {
                    if (gameInstance.gamePhase != GameTurnPhase.WaitForHeroAction)
                    {
                        dmAudio.PlayUIFX("ui_failure");
                    }
                    else
                    {
                        // A consumable must still be in the inventory. Using it closes the
                        // inventory and records it, so a following activation of the same slot can
                        // confirm its target tile.
                        dmConsumable asConsumable = asItem as dmConsumable;
                        if (asConsumable != null)
                        {
                            if (!gameInstance.dungeonMans.IsItemInInventory(asItem))
                            {
                                dmAudio.PlayUIFX("ui_failure");
                            }
                            else
                            {
                                gameInstance.dungeonMans.UseConsumable(asConsumable, gameInstance, false);
                                gameInstance.bInventoryMode = false;
                                hotbarableInTargetingMode = hb;
                            }
                        }
                        else
                        {
                            dmEquippable asEquippable = asItem as dmEquippable;
                            if (asEquippable != null)
                            {
                                // Equippables activated from a paper-doll slot, meaning any slot
                                // value other than ES_MAX_POSITIONS, are ignored here.
                                if (button.paperDollSlot != ESlot.ES_MAX_POSITIONS)
                                {
                                    return;
                                }
                                string heroGiggle = "";
                                // The quick-equip result picks a log line. A success also spawns
                                // an emitter showing the item's sprite, offset by -1.25 on Y from
                                // the hero's location. The dialog-spawning result, max and any
                                // unlisted result log nothing.
                                switch (gameInstance.EquipHeroItem(asEquippable))
                                {
                                    case dmGame.EQuickEquipResult.successful_equip:
                                        heroGiggle = "Equipped " + asEquippable.GetName();
                                        dmEmitter item = gameInstance.SpawnEmitterFromArchetype("emitter_item_over_head");
                                        item.SetExactLocation((Vector2)(gameInstance.dungeonMans.Location - Vector2.UnitY * 1.25f));
                                        item.AssignSpriteToAllParticles(asEquippable.GetHotbarSprite(EHotbarableSpriteCondition.Color));
                                        break;
                                    case dmGame.EQuickEquipResult.already_equipped:
                                        heroGiggle = "Already had " + asEquippable.GetName() + " equipped!";
                                        break;
                                    case dmGame.EQuickEquipResult.cant_equip:
                                        heroGiggle = "^1Can't equip ^7" + asEquippable.GetName() + ".";
                                        break;
                                    case dmGame.EQuickEquipResult.idk_what_this_is:
                                        heroGiggle = "^1Can't equip ^7" + asEquippable.GetName() + ".";
                                        break;
                                    case dmGame.EQuickEquipResult.spawned_dialog_so_indecisive:
                                        break;
                                    case dmGame.EQuickEquipResult.max:
                                        break;
                                    default:
                                        break;
                                }

                                if (!string.IsNullOrEmpty(heroGiggle))
                                {
                                    gameInstance.AddStringToLog(heroGiggle, null, false);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                dmSpecialPower asPower = hb as dmSpecialPower;
                if (asPower != null)
                {
                    // All four conditions must hold, and HandleTileSelection runs only when the
                    // first three do, because && stops at the first false. Once the tile is
                    // confirmed, the method returns whether or not targeting ended.
                    if (gameInstance.dungeonMans.chamberedSpecialPower != null && gameInstance.bTargetingMode && hotbarableInTargetingMode == hb && gameInstance.HandleTileSelection())
                    {
                        if (gameInstance.dungeonMans.chamberedSpecialPower == null)
                        {
                            gameInstance.RemoveTargetingIcon();
                            gameInstance.bUpdateWorldThisTick = true;
                            gameInstance.bTargetingMode = false;
                            hotbarableInTargetingMode = null;
                        }
                        return;
                    }

                    // Recorded before trying the power, so a later activation of the same slot can
                    // confirm its target. A successful use in select-power mode closes the skills
                    // menu.
                    hotbarableInTargetingMode = hb;
                    string powerArchetype = asPower.ArchetypeName;
                    if (gameInstance.TryUsingHeroPower(powerArchetype))
                    {
                        if (gameInstance.bSelectPowerMode)
                        {
                            dmSkillsAndPowersMenu2023.CloseMenu();
                        }
                    }
                }
            }
        }
    }
}
