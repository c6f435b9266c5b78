/*
 * Holds generator data read from an entity definition: BuildFromEntityDef walks the key/value
 * pairs, lowercasing each key and keeping only a lowercased "name" value, and InitFromArchetype
 * copies that name, and nothing else, from another instance.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace DungeonMans
{
    [System.Diagnostics.DebuggerDisplay("Arc:{ArchetypeName}")]  
    public class dmGeneratorData
    {
        public string strName;

        public string ArchetypeName;
 
        public virtual void BuildFromEntityDef(dvDefInfo def)
        {
            string type = null;
            string param = null;
            def.ResetCounter();
            while (def.GetKeyAndValue(ref type, ref param))
            {
                type = type.ToLowerInvariant();

                if (type == "name")
                {
                    strName = param.ToLowerInvariant();
                }

                // Advance runs on every pass, so unrecognized keys are simply skipped.
                def.Advance();
            }
        }

        public virtual void InitFromArchetype(dmGeneratorData _arc)
        {
            this.strName = _arc.strName;
        }

    }
}
