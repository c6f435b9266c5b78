namespace DungeonMans
{
	/// <summary>
	/// Something that can sit in a hotbar slot and be dragged with the mouse between the hotbar,
	/// the inventory list, the paper doll and other drag-and-drop spots: items and special powers.
	/// </summary>
	public interface IHotbarable
	{
		dmSprite GetHotbarSprite(EHotbarableSpriteCondition condition);
		string GetHotbarableName();
		int GetHotbarDisplayQuantity();
		void PlayPickupSFX();

		EHotbarInteractResult OnPickedupByMouseFromInventoryList(ui_mouseFrame_DragAndDrop sourceInventorySlot);
		EHotbarInteractResult OnPickedupByMouseFromPaperDoll(ui_mouseFrame_DragAndDrop sourceDollSlot);
		EHotbarInteractResult OnPickedupByMouseFromHotbarSlot(ui_mouseFrame_DragAndDrop sourceHotbarSlot);
		EHotbarInteractResult OnPickedupByMouseFromOtherDragAndDropSpot(ui_mouseFrame_DragAndDrop sourceSpot);

		EHotbarInteractResult OnDroppedByMouseIntoHotbar(ui_mouseFrame_DragAndDrop targetHotbarSlot);
		EHotbarInteractResult OnDroppedByMouseIntoNothing();
		EHotbarInteractResult OnDroppedByMouseIntoOtherDNDSpot(ui_mouseFrame_DragAndDrop otherSlot);
		EHotbarInteractResult OnDroppedByMouseIntoInventoryList(ui_mouseFrame_DragAndDrop inventorySlot);
		EHotbarInteractResult OnDroppedByMouseIntoPaperDoll(ui_mouseFrame_DragAndDrop dollSlot);
	}
}
