/*
 * Keeps named dmScriptVar entries in a dictionary created on first use, with typed getters and
 * setters over it. Setters create a var on demand and overwrite its type; getters give null or
 * zero for a missing name and log a script error when the stored type differs from the one asked
 * for. Saving writes a count, then a key element and the var's XML for each non-object entry;
 * loading reads that many key and var pairs back, so the caller must pass the saved count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace DungeonMans {

    public class dmScriptVarContainer
    {
        Dictionary<String, dmScriptVar> _scriptVars;
        /// <summary>
        /// Created on first access, so a container that never touches a var never allocates a
        /// dictionary.
        /// </summary>
        protected Dictionary<String, dmScriptVar> scriptVars
        {
            get {
                return _scriptVars ?? (_scriptVars = new Dictionary<String, dmScriptVar>()); 
            }
        }

        public int GetVarCount() { return scriptVars.Count; }
        /// <summary>
        /// Returns the existing var or adds a new unset one under the name, so repeated names share
        /// one var.
        /// </summary>
        private dmScriptVar GetOrCreateVarInternal(string strName)
        {
            dmScriptVar scriptVar;
            scriptVars.TryGetValue(strName, out scriptVar);
            if (scriptVar == null)
            {
                scriptVar = new dmScriptVar();
                scriptVars[strName] = scriptVar;
            }
            return scriptVar;
        }

        public int ModifyScriptVar_Int( string name, int delta ) {
            dmScriptVar scriptVar = GetOrCreateVarInternal( name );
            // The unboxing cast reads a new var as 0, so the delta becomes the value; a float,
            // string or object var makes the cast throw.
            int newValue = (int)scriptVar.GetValue();
            newValue += delta;
            // The action is reset to action_none, so a decrementing counter stops counting down
            // once modified here.
            scriptVar.SetValue( newValue, dmScriptVar.EVarFlags_Action.action_none );
            return newValue;
        }
        public float ModifyScriptVar_Float( string name, float delta ) {
            dmScriptVar scriptVar = GetOrCreateVarInternal( name );
            // Convert.ToSingle also accepts an int var, so an int 3 plus 0.5 becomes 3.5 and the
            // var turns into a float.
            float newValue = Convert.ToSingle(scriptVar.GetValue());
            newValue += delta;
            scriptVar.SetValue( newValue, dmScriptVar.EVarFlags_Action.action_none );
            return newValue;
        }

        public void SetScriptVar_Int( string strName, int iValue, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            GetOrCreateVarInternal(strName).SetValue( iValue, action );
        }

        public void SetScriptVar_Float(string strName, float fValue, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            GetOrCreateVarInternal(strName).SetValue(fValue, action);
        }

        public void SetScriptVar_String(string strName, string sValue, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            // Setting a var to null or empty erases it from our array
            if (string.IsNullOrEmpty(sValue))
            {
                if (scriptVars.ContainsKey(strName))
                {
                    scriptVars.Remove(strName);
                    return;
                }
            }
            else
            {
                // Or, we STORE the var
                dmScriptVar v = GetOrCreateVarInternal(strName);
                // Replaces any earlier value of any type under this name.
                v.SetValue(sValue, action);
            }
        }

        public void SetScriptVar_Object_WillNotSerialize(string strName, object storedObject, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            // Object vars are skipped by WriteToSaveGame, so they are absent after a load.
            GetOrCreateVarInternal(strName).SetValue(storedObject, action);
        }

        object GetScriptVar_Internal(string strName, dmScriptVar.EVarFlags_Type e)
        {
            dmScriptVar scriptVar;
            scriptVars.TryGetValue(strName, out scriptVar);
            if (scriptVar == null) { return null; }
            // On a type mismatch the error goes to the game log and null is returned, which the
            // typed getters turn into 0, 0.0f or null.
            if (scriptVar.flagType != e)
            {
                dmUtilities.theGame.AddStringToLog("^1SCRIPT ERROR: Requested '" + strName + "' as " + e.ToString() + ", but it is actually a " + scriptVar.flagType.ToString() + "^7");
                return null;
            }
            return scriptVar.GetValue();
        }

        public int GetScriptVar_Int(string strName)
        {
            object v = GetScriptVar_Internal(strName, dmScriptVar.EVarFlags_Type.var_int);
            if (v == null) { return 0; }
            return (int)v;
        }

        public float GetScriptVar_Float(string strName)
        {
            object v = GetScriptVar_Internal(strName, dmScriptVar.EVarFlags_Type.var_float);
            if (v == null) { return 0.0f; }
            return (float)v;
        }

        public string GetScriptVar_String(string strName)
        {
            // Missing or mismatched vars give null.
            return (string)GetScriptVar_Internal(strName, dmScriptVar.EVarFlags_Type.var_string);
        }

        public object GetScriptVar_Object(string name)
        {
            return GetScriptVar_Internal(name, dmScriptVar.EVarFlags_Type.var_object);

        }

        public void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            // Object variables have no saved body, so they are left out of both the count and
            // the entries written.
            int count = scriptVars.Values.Count(v => v.flagType != dmScriptVar.EVarFlags_Type.var_object);
            writer.WriteElementString("scriptvars", count.ToString());
            int i = 0;
            foreach (KeyValuePair<string, dmScriptVar> pair in scriptVars )
            {
                if (pair.Value.flagType == dmScriptVar.EVarFlags_Type.var_object) { continue; }
                // Keys are numbered key_0, key_1 and so on over written entries only, so skipped
                // object vars leave no gaps.
                writer.WriteElementString("key_" + i.ToString(), pair.Key );
                pair.Value.WriteToSaveGame( writer );
                i++;
            }
        }
        /// <summary>
        /// Reads the sequence WriteToSaveGame wrote, taking each key as element content whatever
        /// its key_i name; a loaded key replaces an existing var of that name and other vars stay.
        /// </summary>
        public void ReadFromSaveGame(XmlReader reader, dmGame theGame, int numVars)
        {
            for (int i = 0; i < numVars; ++i)
            {
                string key = reader.ReadElementContentAsString();
                dmScriptVar scriptVar = new dmScriptVar();
                scriptVar.ReadFromSaveGame(reader, theGame);
                scriptVars[key] = scriptVar;
            }
        }
    }
}
