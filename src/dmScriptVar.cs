/*
 * Holds one typed script variable, a string, int, float or object, with a type flag saying which
 * field is live and an action saying how it ages. Each SetValue overload clears the other fields
 * and sets the value, type and action together, so GetValue returns the field that matches the
 * flag. UpdateForEndOfRound counts down decrementing values, and the save methods write action,
 * type and value as XML child elements and read them back, leaving object values out.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmScriptVar
    {
        /// <summary>
        /// Values start at 1, so a new dmScriptVar with the default 0 matches no type and no
        /// action.
        /// </summary>
        public enum EVarFlags_Type
        {
            var_string = 1,
            var_int,
            var_float,
            var_object,
            count,
        };
        public enum EVarFlags_Action
        {
            action_none = 1,
            action_decrement,
            action_clearatendofturn,
            action_clearonmapchange,
        };
        public EVarFlags_Type flagType;
        public EVarFlags_Action actionType;
        
        string strValue;
        int intValue;
        float floatValue;
        object objectValue;

        public object GetValue()
        {
            switch (flagType)
            {
                case EVarFlags_Type.var_string:
                    {
                        return strValue;
                    }
                case EVarFlags_Type.var_float:
                    {
                        return floatValue;
                    }
                case EVarFlags_Type.var_int:
                    {
                        return intValue;
                    }
                case EVarFlags_Type.var_object:
                    {
                        return objectValue;
                    }
                // A var never set has type 0, matches no case and reads as boxed int 0;
                // ModifyScriptVar_Int relies on this to unbox a new var as 0.
                default:
                    {
                        return 0;
                    }

            }
        }

        public void SetValue(int iVal, EVarFlags_Action action = EVarFlags_Action.action_none)
        {
            // Each overload zeros the other three fields so no stale value of an earlier type
            // remains.
            floatValue = 0.0f;
            strValue = null;
            objectValue = null;
            intValue = iVal;
            flagType = EVarFlags_Type.var_int;
            actionType = action;
        }

        public void SetValue(float fVal, EVarFlags_Action action = EVarFlags_Action.action_none)
        {
            intValue = 0;
            strValue = null;
            objectValue = null;
            floatValue = fVal;
            flagType = EVarFlags_Type.var_float;
            actionType = action;
        }

        public void SetValue(string sVal, EVarFlags_Action action = EVarFlags_Action.action_none)
        {
            floatValue = 0.0f;
            intValue = 0;
            objectValue = null;
            strValue = sVal;
            flagType = EVarFlags_Type.var_string;
            actionType = action;
        }
        public void SetValue(object storedObject, EVarFlags_Action action = EVarFlags_Action.action_none)
        {
            floatValue = 0.0f;
            intValue = 0;
            strValue = null;
            objectValue = storedObject;
            flagType = EVarFlags_Type.var_object;
            actionType = action;
        }

        /// <summary>
        /// Only action_decrement vars change; int and float each drop by one while above zero, so
        /// an int counter stops at 0.
        /// </summary>
        public void UpdateForEndOfRound()
        {
            if (actionType == EVarFlags_Action.action_decrement)
            {
                if (intValue > 0) { --intValue; }
                if (floatValue > 0.0f) { --floatValue; }
            }
        }


        public void WriteToSaveGame( EvlatroWriter_XML writer )
        {
            // Can't serialize generic objects
            if (flagType == EVarFlags_Type.var_object)
                return;

            // Writes a dmScriptVar element holding action, type and value children, which
            // ReadFromSaveGame reads back by name.
            writer.WriteStartElement("dmScriptVar");

            writer.WriteElementString("action", actionType.ToString());
            writer.WriteElementString("type", flagType.ToString());

            // The value is saved as the text of GetValue, e.g. an int 7 as "7".
            writer.WriteElementString("value", GetValue().ToString());

            writer.WriteEndElement();
        }
        public void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            // Acts only when positioned on a dmScriptVar start element; otherwise nothing is read
            // and the var is left unchanged.
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "dmScriptVar")
            {
                reader.Read();
                string value = null;
                // Children are read in any order until the end element; ReadElementContentAsString
                // moves past each one, and unknown children are read and dropped.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    string nameStr = reader.Name;
                    string valueStr;
                    switch (nameStr) {
                        case "action":
                        {
                            valueStr = reader.ReadElementContentAsString();
                            // Parses the member name that ToString wrote; an unknown name throws.
                            actionType = (EVarFlags_Action)Enum.Parse(typeof(EVarFlags_Action), valueStr);
                            break;
                        }
                        case "type":
                        {
                            valueStr = reader.ReadElementContentAsString();
                            flagType = (EVarFlags_Type)Enum.Parse(typeof(EVarFlags_Type), valueStr);
                            break;
                        }
                        case "value":
                        {
                            value = reader.ReadElementContentAsString();
                            break;
                        }
                        default:
                        {
                            reader.ReadElementContentAsString();
                            break;
                        }
                    }
                }
                reader.ReadEndElement();

                // The value is kept as text until the loop ends, so it is converted with the final
                // type whatever the child order; a failed parse leaves 0, and any other type keeps
                // no value.
                switch (flagType)
                {
                    default:
                        break;
                    case EVarFlags_Type.var_float:
                        float.TryParse(value, out floatValue);
                        break;
                    case EVarFlags_Type.var_int:
                        int.TryParse(value, out intValue);
                        break;
                    case EVarFlags_Type.var_string:
                        strValue = value;
                        break;
                }

            }
        }

    }


}
