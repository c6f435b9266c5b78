/*
 * A WinForms list box whose Sort override orders items by their ToString text, using
 * dmUtilities.CompareStringsAlphabetic in a bubble sort.
 */
using System;
using System.Windows.Forms;

namespace DungeonMans
{
    public class ListBoxAlphaSorted : ListBox
    {
        public ListBoxAlphaSorted()
        {

        }

        protected override void Sort()
        {
            if (this.Items.Count <= 1)
                return;

            bool bChanged;

            do
            {
                bChanged = false;
                // Each pass runs from the end toward the start. A pair is swapped only when the
                // comparison returns exactly -1, so equal items keep their order. Passes repeat
                // until one makes no swap.
                for (int i = Items.Count - 1; i > 0; i--)
                {
                    string stItem1 = Items[i].ToString();
                    string stItem2 = Items[i - 1].ToString();
                    if (dmUtilities.CompareStringsAlphabetic(stItem1, stItem2) == -1)
                    {
                        object temp = Items[i];
                        Items[i] = Items[i - 1];
                        Items[i - 1] = temp;
                        bChanged = true;
                    }
                }
            } while (bChanged);
        }
    }

}
