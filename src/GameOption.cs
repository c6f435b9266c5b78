/*
 * Describes one menu setting, either an on/off toggle or a wrapping integer, and pushes each
 * change into the running game. ChangeValue finds a public dmGame field named by
 * propertyToSetInGame through reflection and writes the new value onto dmUtilities.theGame. It
 * then calls the parameterless dmGame method named by functionToCallInGameOnChange. SetBoolOption
 * or SetIntOption must run first to pick the type and starting value. The getters return the
 * stored value even when no game field matched.
 */
using System;
using Microsoft.Xna.Framework;
using System.Reflection;

namespace DungeonMans
{
    //  definitions  //
    public enum EGameOptionType
    {
        boolean,  // on/off
        integer, // n values, increment and wrap
        none  // There is nothing here.
    }

    public class GameOption
    {
        public String strOptionText;
        public String strTrue;
        public String strFalse;
        /// <summary>
        /// Name of a public dmGame field; when empty or unmatched, the option only changes its own
        /// stored value.
        /// </summary>
        public String propertyToSetInGame;
        /// <summary>
        /// Name of a public parameterless dmGame method invoked after each change. When unset or
        /// unmatched, a UI click plays instead; when found, no click plays.
        /// </summary>
        public String functionToCallInGameOnChange;
        public EGameOptionType OptionType
        {
            get { return optionType; }
        }
        private bool booleanValue;
        private int intValue;
        private int minValue, maxValue;

        private EGameOptionType optionType;

        /// <summary>
        /// Booleans ignore delta and flip. Integers wrap to the other end instead of clamping. With
        /// min 0, max 3 and value 3, a delta of +1 gives 4, which becomes 0. From 0, a delta of -1
        /// becomes 3. A large step such as +5 from 3 also lands on 0, not on a modulo result.
        /// </summary>
        public void ChangeValue(int delta)
        {
            Type theType = typeof(dmGame);

            FieldInfo fThing = null;
            if (!String.IsNullOrEmpty(propertyToSetInGame))
            {
                fThing = theType.GetField(propertyToSetInGame);
            }

            if (this.optionType == EGameOptionType.boolean)
            {
                booleanValue = !booleanValue;
                if (fThing != null)
                {
                    fThing.SetValue(dmUtilities.theGame, booleanValue);

                    // Writing the field is not enough for this option. The window resize handler
                    // is called directly, with null sender and args, right after the write.
                    if (propertyToSetInGame == "option_magnifiedView")
                    {
                        dmUtilities.theGame.Window_ClientSizeChanged(null, null);
                    }
                }
            }
            else
            {
                intValue += delta;
                if (intValue < this.minValue)
                {
                    this.intValue = maxValue;
                }
                else if (intValue > this.maxValue)
                {
                    intValue = minValue;
                }

                if (fThing != null)
                    fThing.SetValue(dmUtilities.theGame, intValue);
                }

            if (!String.IsNullOrEmpty(functionToCallInGameOnChange))
            {
                MethodInfo function = typeof(dmGame).GetMethod(functionToCallInGameOnChange);

                if (function != null)
                {
                    function.Invoke(dmUtilities.theGame, null);
                }
                else
                {
                    // couldn't find the function! play feedback noise for now
                    dmAudio.PlayUIFX("ui_click_02");
                }
            }
            else
            {
                dmAudio.PlayUIFX("ui_click_02"); // No function to call in the game, so just play the boink noise for UI response
            }
        }

        public void SetBoolOption(bool startingValue)
        {
            this.optionType = EGameOptionType.boolean;
            this.booleanValue = startingValue;
        }

        public void SetIntOption(int startingValue, int min, int max)
        {
            this.optionType = EGameOptionType.integer;
            this.intValue = startingValue;
            this.minValue = min;
            this.maxValue = max;
        }

        public bool GetBooleanValue()
        {
            return this.booleanValue;
        }

        public int GetIntValue()
        {
            return this.intValue;
        }


    }
}
