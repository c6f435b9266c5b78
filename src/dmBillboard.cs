/*
 * A usable billboard actor reads optional dialog settings from its entity def or archetype and,
 * when used, opens a dialog whose message and title are rolled from tables and whose responses are
 * the entries of a named table. It draws with a small sort offset so it appears over what it
 * stands on.
 */
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    public class dmBillboard : dmUsableActor
    {
        string strDialogMessage;
        string strDialogResponse;
        string strDialogTitle;
        bool bHasDialog;
        
        public override void BuildFromEntityDef(dvDefInfo def)
        {
            // init from def
            string strKey = null;
            string strValue = null;
            def.ResetCounter();
            while( def.GetKeyAndValue(ref strKey,ref strValue))
            {
                strKey = strKey.ToLowerInvariant();
                // Setting any of the three keys marks the billboard as having a dialog, so a def
                // giving only a title still passes the first check in UsedByActor.
                if (strKey == "dialog_message")
                {
                    strDialogMessage = strValue;
                    bHasDialog = true;
                }
               
                if(strKey == "dialog_title")
                {
                    strDialogTitle = strValue;
                    bHasDialog = true;
                }
                if(strKey == "dialog_response")
                {
                    strDialogResponse = strValue;
                    bHasDialog = true;
                }

                // onwards!
                def.Advance();
            }
            base.BuildFromEntityDef(def);
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            // The archetype must be a dmBillboard; its dialog fields are copied after the base
            // initialisation.
            base.InitFromArchetype(_arc);
            dmBillboard other = _arc as dmBillboard;
            strDialogTitle = other.strDialogTitle;
            strDialogMessage = other.strDialogMessage;
            strDialogResponse = other.strDialogResponse;
            bHasDialog = other.bHasDialog;
        }

        public override void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            // we want billboards drawn on top of things that they're standing on top of
            theRenderer.fForcedDrawSortValue += 0.005f;
            base.DrawActor(theGame, theRenderer);
            // Subtracting the same amount right after the base draw keeps the raised sort value
            // from carrying over to actors drawn afterwards.
            theRenderer.fForcedDrawSortValue -= 0.005f;
        }
        
        public override bool UsedByActor(dmActor user, dmGame theGame)
        {
            if (bHasDialog == false)
            {
                return false;
            }

            // build our params
            string strMess = dmUtilities.RollOnTable(strDialogMessage, 0);
            
            // build title, default to our entity name
            string strTitle = Name;
            // With no dialog_title the dialog is titled with the entity's Name; a title value is
            // rolled on like the message.
            if (string.IsNullOrEmpty(strDialogTitle) == false)
            {
                strTitle = dmUtilities.RollOnTable(strDialogTitle, 0);
            }
            // build response table
            dmTable responseTable = dmUtilities.GetTableIfExists(strDialogResponse);
            // No response table means no dialog and a false return, even though the message and
            // title were already rolled.
            if (responseTable == null)
            {
                return false;
            }
            int iNumResponses = responseTable.NumberOfEntries();
            // Entries are copied in index order 0 to N-1; a table with zero entries gives an empty
            // response array.
            string[] responsesArray = new string[iNumResponses];
            for (int i = 0; i < iNumResponses;++i)
            {
                responsesArray[i] = responseTable.GetEntry(i, null);
            }

            // set up dialog
            dmDialogBox thisDialog = new dmDialogBox((dmActor)this, strMess, responsesArray);
            thisDialog.strName = strTitle;

            // spawn and setup dialog
            theGame.SpawnDialog(thisDialog, 0.0f);
            return true;
        }
    }
}
