/*
 * Holds one parsed definition: string key/value pairs, plus child definitions stored under their
 * entityName. It also keeps a cursor for walking the keys. To walk them, call ResetCounter, then
 * call GetKeyAndValue and Advance in turn until GetKeyAndValue returns false. The walk follows the
 * Hashtable's own order, not the order keys were added.
 */
using System.Collections;

namespace DungeonMans
{
    public class dvDefInfo
    {
        private Hashtable hashKeys;
        private Hashtable hashEntities;
        /// <summary>
        /// The cursor is shared by ResetCounter, GetKeyAndValue and Advance, so only one walk over
        /// the keys can be in progress at a time.
        /// </summary>
        private IDictionaryEnumerator dictCount;
        private bool endOfKeys;
        private bool bIsEmpty = true;
        private string name = null;

        public string entityName
        {
            get { return name; }
            set { name = value; }
        }
        public bool isEmpty
        {
            get { return bIsEmpty; }
        }

        public dvDefInfo()
        {
            hashKeys = new Hashtable(256);
            hashEntities = new Hashtable(16);
            dictCount = hashKeys.GetEnumerator();
            // endOfKeys starts true, so GetKeyAndValue returns false until ResetCounter has run.
            endOfKeys = true;
            bIsEmpty = true;
        }

        public string GetKey(string strKey)
        {
            if (hashKeys[strKey] != null)
            {
                return ((string)hashKeys[strKey]).ToString();
            }

            return null;
            
        }

        public void SetKey(string strKey, string strValue)
        {
            // bIsEmpty turns false even when the key is a duplicate. Hashtable.Add throws on a
            // repeated key; the first value is kept and an error line naming the entity and key is
            // recorded instead.
            bIsEmpty = false;
            try
            {
                hashKeys.Add(strKey, strValue);
            }
            catch
            {
                dmUtilities.theGame.errorsDuringContentLoadingList.Add("Bad Data in entity '" + this.name + "', key '" + strKey + "' added twice.");
            }
        }

        public void SetEntity(dvDefInfo eDef)
        {
            // Unlike SetKey, a repeated or null child name is not caught here and throws out of
            // this call.
            hashEntities.Add(eDef.entityName, eDef);
        }
        
        public dvDefInfo GetEntity(string strKey)
        {
            if (hashEntities[strKey] != null)
            {
                return ((dvDefInfo)hashEntities[strKey]);
            }

            return null;
        }

        public void WriteToConsole()
        {
            foreach (string s in hashKeys.Keys)
            {
                s.ToString();
            }

            foreach (string s2 in hashEntities.Keys)
            {
                dvDefInfo x = (dvDefInfo)hashEntities[s2];

                x.WriteToConsole();
            }

            ResetCounter();
        }

        public void WriteKeysToConsole()
        {
            ResetCounter();
            string strKey = null;
            string strValue = null;

            while (GetKeyAndValue(ref strKey, ref strValue))
            {
                Advance();
            }

            ResetCounter();
        }

        public void ResetCounter()
        {
            // A fresh enumerator is taken each time, because adding keys after an enumerator is
            // made invalidates it. MoveNext then places it on the first entry.
            dictCount = hashKeys.GetEnumerator();
            dictCount.Reset();
            dictCount.MoveNext();
            endOfKeys = false;
        }

        public bool GetKeyAndValue(ref string strKey, ref string strValue)
        {
            if (endOfKeys == true)
            {
                return false;
            }

            // On an empty table MoveNext found no entry, so reading Key throws, and the catch
            // turns that into false, the same as reaching the end.
            try
            {
                strKey = dictCount.Key.ToString();
                strValue = dictCount.Value.ToString();
            }
            catch
            {
                return false;
            }

            return true;
        }

        public void Advance()
        {
            endOfKeys = !dictCount.MoveNext();
        }
    }
}
