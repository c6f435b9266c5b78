/*
 * Runs the academy headmaster's conversations as a state machine keyed by strCurrentConversation.
 * EncroachedBy picks an opening dialog from the game mode and the hero's progress, and each dialog
 * method records the key that ProcessDialogResponse later switches on to route the player's
 * choice. Turning in relics chains across dialogs: each turn-in dialog leaves the key at "cash in
 * academy item", so dismissing it processes the next item, until none remain or an upgrade asks to
 * reload the academy. Turn-ins record unlocks in dmGazetteer.academyProgress, credit metal and
 * essences, save gazetteer data, and queue reward messages. Retirement and the Bannermans story
 * use the same key-driven chaining.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
  public class NPCAcademyHeadmaster : dmTownsmans
  {
    /// <summary>
    /// Page index for ShowBrandNewCampaignDialog. It goes up by one on every "newhero" response.
    /// Any value past 5 hits the default case, which spawns nothing and so ends the intro.
    /// </summary>
    private int iNewCampaignDialogStep;
    /// <summary>
    /// Page index for ShowNewHeroAfterTheFirstDialog, with valid pages 0 to 2. It goes up by one on
    /// every "anotherhero" response, whichever option was picked.
    /// </summary>
    private int iNewHeroDialogStep;
    /// <summary>
    /// Routing key read by ProcessDialogResponse. Every dialog that expects a routed answer sets
    /// it, and when two dialogs are spawned in one call, the key set last decides where the next
    /// response goes. Keys with no matching case, such as "pestering", "nevermind" or "", only
    /// reach the base handler.
    /// </summary>
    private string strCurrentConversation;
    /// <summary>
    /// Filled lazily from the hero's name on the first encroach, and refreshed in
    /// TalkAboutHorselessHeadsmans. It is used in the speech text.
    /// </summary>
    private string strHeroName;
    /// <summary>
    /// Alchemy unlock count taken when a normal visit starts. HandlePotentialTurnInOfAcademyItem
    /// compares it with the live count to see whether the lab grew during this visit.
    /// </summary>
    private int iAlchemyRankAtStart;
    /// <summary>
    /// Library rank snapshot. CashInAllBooks takes it again just before adding books, so its
    /// comparison only reflects the books from that call.
    /// </summary>
    private int iLibraryRankAtStart;
    /// <summary>
    /// Monster-knowledge unlock count taken when a normal visit starts.
    /// </summary>
    private int iMuseumRankAtStart;
    /// <summary>
    /// Set when the player refuses to give up the priceless artifact. Later passes of the turn-in
    /// chain then cash it in normally instead of asking again. EncroachedBy clears it, so the
    /// question returns on the next encounter.
    /// </summary>
    private bool bIgnorePricelessArtifact;
    /// <summary>
    /// Per-conversation flags. The first time a category is cashed in, the headmaster speaks a
    /// line. Later items of the same category are removed silently and the chain moves straight on
    /// to the next item. The visiting and infinite-dungeon dialogs clear the first two.
    /// </summary>
    private bool bHaveCollectedMonsterKnowledgeBooksThisConversation;
    private bool bHaveCollectedMetalThisConversation;
    private bool bHaveCollectedEssencesThisConversation;

    public NPCAcademyHeadmaster()
    {
      this.bDontSwapWithHero = true;
    }

    /// <summary>
    /// Called when an actor bumps into the headmaster. The checks run in priority order and the
    /// first match picks the dialog: the no-headmaster modifier, infinite-dungeon mode, the first
    /// talk of a new hero, a hero who never left the academy, a pending Bannermans reveal, and
    /// finally a normal visit. Only the modifier branch skips the base call and returns false.
    /// </summary>
    public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
    {
      // Caches the name once. A null or empty value means no hero has talked here yet.
      if (strHeroName == null || strHeroName == "")
      {
        strHeroName = theGame.dungeonMans.Name;
      }
      // Re-arms the priceless-artifact question for this new conversation.
      bIgnorePricelessArtifact = false;
      // This is an exact type comparison, so a subclass of dmHero would not start any dialog here.
      if (encroacher.GetType() == typeof(dmHero))
      {
        dmHero hero = (dmHero)encroacher;
        // When this modifier is active, the headmaster acts as if nobody is there. All four
        // replies just close the dialog, because the reason is HERODR_JustADialog and no
        // conversation key is set.
        if (dmPay2Lose.GetModifier(EPay2LoseModifiers.academy_no_headmaster) > 0)
        {
          var dialog = new dmDialogBox();
          dialog.dialogInstigator = this;
          dialog.strDialogText = "Hmm? Is somebody there? I could have sworn I heard something. Guess I'm getting on in years. That or one too many Paingolin-induced concussions.";
          dialog.dialogResponses[0] = "What, hey! Hello? I'm right here! Helloooooo...?";
          dialog.dialogResponses[1] = "This is so invalidating. I am a real person!";
          dialog.dialogResponses[2] = "Is this the silent treatment? What did I ever do to you?";
          dialog.dialogResponses[3] = "Am I real? Am I alive? Maybe I'm a ghost! Maybe everyone's a ghost! What is real?";
          dialog.iNumResponses = 4;
          theGame.SpawnDialog(dialog);
          hero.dialogReason = HeroDialogReason.HERODR_JustADialog;
          return false;
        }
        else if (dmFiniteDungeon.bInfiniteDungeonMode)
        {
          ShowInfiniteDungeonChatDialog();
        }
        else if (theGame.dungeonMans.bHeardIntroductoryTalk == false)
        {
          // With no recorded hero deaths, this is the campaign's first graduate and gets the full
          // six-page intro. Later heroes get the shorter three-page version.
          if (dmGazetteer.numberOfHeroDeaths == 0)
          {
            ShowBrandNewCampaignDialog(theGame);
          }
          else
          {
            ShowNewHeroAfterTheFirstDialog(theGame);
          }
        }
        else if (hero.bNeverLeftAcademy)
        {
          ShowPesteringDungeonmansDialog(theGame);
        }
        else if (ReadyToFirstTeachBannermans())
        {
          this.BannermansDialog_Reveal();
        }
        else
        {
          // Snapshots the progress counts before the visit menu opens, so that upgrades earned
          // during this visit can be detected later.
          iAlchemyRankAtStart = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST);
          iMuseumRankAtStart = dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE);
          iLibraryRankAtStart = dmGazetteer.academyProgress.GetLibraryRank();
          ShowVisitingDungeonmansDialog(theGame);
        }
      }
      return base.EncroachedBy(encroacher, theGame);
    }

    /// <summary>
    /// Shown while the hero has not yet left the academy. The wording changes once any UPGRADES
    /// unlock exists, because faculty training is then on offer.
    /// </summary>
    private void ShowPesteringDungeonmansDialog(dmGame theGame)
    {
      strCurrentConversation = "pestering";
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.UPGRADES) > 0)
      {
        dialog.strDialogText = "Adventure awaits, " + theGame.strPlayerName + ". Go check with the faculty for special training if you like, but don't tarry too long. ";
        dialog.strDialogText += " There is a world of monsters just waiting to be crushed!";
      }
      else
      {
        dialog.strDialogText = "Alright " + theGame.strPlayerName + ", get out there and find some dungeons!";
      }
      
      dialog.dialogResponses[0] = "Thanks Headmaster!";
      dialog.iNumResponses = 1;
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Infinite-dungeon version of the visit menu. It reuses the "visiting" key, so responses 0 to
    /// 3 route exactly as they do in the academy. With only four options, the overworld-remake and
    /// retirement branches cannot be reached from here.
    /// </summary>
    private void ShowInfiniteDungeonChatDialog()
    {
      dmGame theGame = dmUtilities.theGame;
      strCurrentConversation = "visiting";
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 4;
      // Replaces the response array with one of exactly four entries, which matches iNumResponses.
      dialog.dialogResponses = new string[4];
      dialog.strDialogText = "Hello " + theGame.strPlayerName + "! Good job on that boss back there! What can we do for you here at this Officialy Licensed Academy Pitstop?";
      dialog.dialogResponses[0] = "Just passing through, got lots more monsters to crush!";
      dialog.dialogResponses[1] = "I want to give you some books for the Library.";
      dialog.dialogResponses[2] = "I've brought some relics back to the Academy!";
      dialog.dialogResponses[3] = "My bags are overflowing with mysterious gear and bubbling potions! Can you identify all of this for me?";
      // Clears the silent-repeat flags so the first metal or monster-knowledge turn-in of this
      // chat gets its spoken line again.
      bHaveCollectedMonsterKnowledgeBooksThisConversation = false;
      bHaveCollectedMetalThisConversation = false;
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Builds the main academy menu. Option 5 (retire) exists only at hero level 10 or higher, and
    /// the array is sized to fit. For example, level 9 gives 5 entries (indices 0 to 4) and level
    /// 10 gives 6.
    /// </summary>
    private void ShowVisitingDungeonmansDialog(dmGame theGame)
    {
      strCurrentConversation = "visiting";
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      // Sets the option count and sizes the array so that index 5 is only written when it exists.
      int iNumResponses = theGame.dungeonMans.iLevel >= 10 ? 6 : 5;
      dialog.iNumResponses = iNumResponses;
      dialog.dialogResponses = new string[iNumResponses];
      dialog.strDialogText = "Hello " + theGame.strPlayerName + "! What brings you back to the Academy?";
      dialog.dialogResponses[0] = "Just visiting, Headmaster.";
      dialog.dialogResponses[1] = "I want to give you some books for the Library.";
      dialog.dialogResponses[2] = "I've brought some relics back to the Academy!";
      dialog.dialogResponses[3] = "My bags are overflowing with mysterious gear and bubbling potions! Can you identify all of this for me?";
      dialog.dialogResponses[4] = "I'd like to create an entirely new overworld while keeping the Academy data saved.";
      if (iNumResponses > 5) dialog.dialogResponses[5] = "Headmaster, I think it's time for me to ^1retire from adventuring^7.";
      // is it halloween and have we seen the horseless headsman
      if (theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true" && theGame.dungeonMans.GetScriptVar("have_defeated_horseless_headsmans") != "true")
      {
        // During the Halloween event, before the headless ghost is defeated, option 0 becomes a
        // question. ProcessDialogResponse runs the same check, so picking it opens
        // TalkAboutHorselessHeadsmans instead of simply closing.
        dialog.dialogResponses[0] = "Hey Headmaster, what's with that ^oHo^+rs^+el^+e^+ss ^-He^-ad^-sm^-ans^7 ghost face hauntin' up our walkway?";
      }
      bHaveCollectedMonsterKnowledgeBooksThisConversation = false;
      bHaveCollectedMetalThisConversation = false;
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Cashes in one non-stacking relic. It records the unlock first, then credits monster
    /// knowledge, metal and essence in that order, and each category that applies overwrites
    /// headmasterResponse, so the last one wins. When a category was already spoken about this
    /// conversation, the item is removed and the chain re-enters ProcessDialogResponse(2) under the
    /// "visiting" key to handle the next item with no dialog shown. Otherwise a single "Great!"
    /// dialog is spawned and the key stays at "cash in academy item", so dismissing it continues
    /// the chain.
    /// </summary>
    public void CashInAcademyItem(dmGame theGame, dmAcademyItem aitem)
    {
      dmGazetteer.academyProgress.AddUnlock(aitem.academyUnlockType, aitem);
      strCurrentConversation = "cash in academy item";
      string headmasterResponse = null;
      if (aitem.academyUnlockType == AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE)
      {
        dmGazetteer.IsAllMonsterKnowledgeCollected();
        // The unlock was already recorded above, so the silent path only has to drop the item and
        // move on.
        if (this.bHaveCollectedMonsterKnowledgeBooksThisConversation == true)
        {
          strCurrentConversation = "visiting";
          aitem.RemoveMeFromGame(theGame);
          this.ProcessDialogResponse(2, theGame);
          return;
        }
        this.bHaveCollectedMonsterKnowledgeBooksThisConversation = true;
        headmasterResponse = "Wonderful, a whole collection of Monster Knowledge! I'll see that all your notes get to the Museum.";
      }
      bool bAnyMetalWasCollected = false;
      string strMetalGroupName = "";
      int iMetalTurnedIn = 0;
      // Walks the five metal tiers. Slot i is tier i+1, so a metalValue[2] of "7" adds 7 to
      // currentMetal[2] under the tier-3 element name and logs it. The metal is credited before
      // the repeat check below, so a silent repeat still counts.
      for (int i = 0; i < 5; i++)
      {
        if (!string.IsNullOrEmpty(aitem.metalValue[i]))
        {
          bAnyMetalWasCollected = true;
          strMetalGroupName = dmArmory.GetElementNameForTier(i + 1);
          iMetalTurnedIn = dmUtilities.GetIntValue(aitem.metalValue[i]);
          dmArmory.currentMetal[i] += iMetalTurnedIn;
          theGame.AddStringToLog("The Armory recieves ^5" + iMetalTurnedIn.ToString() + "^7 " + dmUtilities.Pluralize("piece", iMetalTurnedIn) + " of ^5" + strMetalGroupName + "^7");
            }
      }
      if (bAnyMetalWasCollected)
      {
        // Same silent-continue pattern as monster knowledge. The dialog is skipped but the metal
        // has already been banked.
        if (this.bHaveCollectedMetalThisConversation == true)
        {
          strCurrentConversation = "visiting";
          aitem.RemoveMeFromGame(theGame);
          this.ProcessDialogResponse(2, theGame);
          return;
        }
        this.bHaveCollectedMetalThisConversation = true;
        headmasterResponse = "Look at all of this shiny, malleable, inexplicably carryable metal you found! I'll send it all to the Armory straight away.";
      }

      bool bAnyEssenceWasCollected = false;
      dmDialogBox essenceDialog = null;
      // DMG_NONE means the item carries no essence. Any other type is added to the cartography
      // desk before the repeat check.
      if (aitem.essenceType != DamageTypes.DMG_NONE)
      {
        bAnyEssenceWasCollected = true;
        dmCartographyDesk.AddEssence(aitem.essenceType);
      }
      if (bAnyEssenceWasCollected)
      {
        if (this.bHaveCollectedEssencesThisConversation == true)
        {
          strCurrentConversation = "visiting";
          aitem.RemoveMeFromGame(theGame);
          this.ProcessDialogResponse(2, theGame);
          return;
        }
        this.bHaveCollectedEssencesThisConversation = true;
        headmasterResponse = "Incredible. Glittering fragments of actual living memory. Get to the bottom of this, " + strHeroName + "! We must know now what they did then.";
        // Essence turn-ins show a shared essence sprite. Every other item shows its own sprite
        // through the null check below.
        essenceDialog = new dmDialogBox();
          essenceDialog.instigatorSprites
            .Add(theGame.theRenderer.GetSpriteByName("essence_all"));
      }
      if (essenceDialog == null){
      essenceDialog = new dmDialogBox();
      essenceDialog.instigatorSprites
        .Add(aitem.sprite);
      }
      // The item name is highlighted, followed by either the category line or, when no category
      // matched, the item's own turn-in text.
      essenceDialog.strDialogText = "^o" + aitem.Name + "^7 \n \n " + 
        (headmasterResponse == null ? aitem.strTurnInText : headmasterResponse);
      essenceDialog.dialogInstigator = this;
      essenceDialog.bUseInstigatorSpriteList = true;
      essenceDialog.bDontReverseSprite = true;
      essenceDialog.iNumResponses = 1;
      essenceDialog.dialogResponses[0] = "Great!";
      // The item is removed and gazetteer progress saved before the confirmation dialog appears,
      // so the unlock is stored even if the dialog is never answered.
      aitem.RemoveMeFromGame(theGame);
      dmAudio.DuckMusic();
      dmAudio.PlayFX("academy_turnin");
      dmAudio.UnDuckMusic(3);
      theGame.SaveGazetteerData();
      theGame.SpawnDialog(essenceDialog);
    }

    /// <summary>
    /// Cashes in every inventory item whose archetype matches strarch, all in one dialog. Each copy
    /// records its own unlock, so five stacked items add five unlocks. The dialog uses the turn-in
    /// text of the last match and the sprite of the first. Its only caller passes the archetype of
    /// an item found in the inventory, so stackList has at least one entry.
    /// </summary>
    public void CashInAcademyItemBulk(dmGame theGame, dmHero hero, string strarch)
    {
      var stackList = new List<dmItem>();
      var strDialog = "";
      // The first pass only collects and records. Removal waits for the loop at the end, so the
      // inventory is never changed while it is being enumerated here.
      foreach (var item in hero.GetInventoryList())
      {
        if (item.ArchetypeName == strarch)
      {
      var aitem = (dmAcademyItem)item;
        strDialog = aitem.strTurnInText;
        stackList.Add(aitem);
      dmGazetteer.academyProgress.AddUnlock(aitem.academyUnlockType, aitem);
      }
      }
         
         
      // Reaching 500 PROOF_OF_STREMF unlocks adds the battlemaster hero sprite.
      if (dmGazetteer.academyProgress
        .GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.PROOF_OF_STREMF) >= 500)
      {
        theGame.AddUnlockedHeroSprite("battlemaster");
      }
      // Leaves the key at "cash in academy item" so dismissing the dialog goes on to the next
      // relic.
      strCurrentConversation = "cash in academy item";
      var dialog = new dmDialogBox();
            dialog.strDialogText
            = strDialog;
      dialog.dialogInstigator = this;
      dialog.instigatorSprites.Add(stackList[0].sprite);
      dialog.bUseInstigatorSpriteList = true;
      dialog.bDontReverseSprite = true;
      dialog.iNumResponses = 1;
      dialog.dialogResponses[0] = "Great!";
      dmAudio.DuckMusic();
      dmAudio.PlayFX("academy_turnin");
      dmAudio.UnDuckMusic(3);
      theGame.SaveGazetteerData();
      theGame.SpawnDialog(dialog);
      // Removes the collected items. For blueprints, it also copies each blueprint's data into the
      // armory.
      foreach (var item in stackList)
      {
        hero.RemoveItemFromInventory(item);
        if (strarch == "blacksmith_blueprint")
          dmArmory.AddBlueprintData(((item as dmBlueprintItem)).
            GetBlueprintData());
      }
    }

    /// <summary>
    /// Turns in every book in one step. It gathers consumables of type "book", adds one LIBRARY
    /// unlock per book, and removes each book. It then compares the library rank before and after.
    /// For example, two books on top of three already turned in give iNumUnlocked 5 and the line
    /// "That makes 5 books turned in!". If the rank changed outside infinite mode, the key becomes
    /// "reloadacademy", so the thank-you dialog's answer reloads the academy.
    /// </summary>
    private void CashInAllBooks(dmGame theGame)
    {
      var dialog = new dmDialogBox();
      string headmasterResponse = null;
      // Fills the shared displayInventoryList with consumables. The cast below relies on this list
      // holding only dmConsumable items, and the list is cleared again before returning.
      theGame.FillInventoryListWithItems(typeof (dmConsumable), true);
      var bookList = new List<dmConsumable>();
      foreach (var item in theGame.displayInventoryList)
      {
        dmConsumable consumable = (dmConsumable) item.myItem;
        if (consumable.itemType == "book")
        {
          bookList.Add(consumable);
        }
      }
      // Rank is taken right before the books are added, so any change comes from this batch alone.
      iLibraryRankAtStart = dmGazetteer.academyProgress.GetLibraryRank();
      foreach (var book in bookList)
      {
        dmGazetteer.academyProgress.AddUnlock(AcademyProgressData.AcademyUnlocksEnum.LIBRARY);
        book.RemoveMeFromGame(theGame);
      }
      int iNumUnlocked =
        dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.LIBRARY);
      var bookReplaceResponse = "";
      strCurrentConversation = "nevermind";
      // Library growth is only applied in the normal academy. In infinite mode the books still
      // count, but the key stays "nevermind".
      if (!dmFiniteDungeon.bInfiniteDungeonMode && (iLibraryRankAtStart != dmGazetteer.academyProgress.GetLibraryRank()))
      {
        bookReplaceResponse = " I think we have enough to expand our library! Let's do that.";
        strCurrentConversation = "reloadacademy";
        int newLibraryRank = dmGazetteer.academyProgress.GetLibraryRank();
        string unlockMessage = "You have expanded the Library to level " + newLibraryRank.ToString();
        // Rank 4 is treated as the top level and unlocks the libromancer hero sprite.
        if (newLibraryRank == 4)
        {
          unlockMessage = unlockMessage + ", the best it can possibly be! Congratulations! You've unlocked the High Libromancer sprite for future Dungeonmens in this Academy!";
          theGame.AddUnlockedHeroSprite("libromancer");
        }
        else
        {
          unlockMessage = unlockMessage + "!";
        }
        unlockMessage = unlockMessage + " \n\n Future graduates can visit the Library to have scrolls up to tier " + newLibraryRank.ToString() + " pre-identified. Also, there are bonus scrolls waiting for you in the Academy War Chest!";
        // A Foomwardens crate turned in earlier, while the library was too small, recorded a
        // FOOMWARDENS unlock. Reaching rank 4 now opens the research station that was waiting on
        // it.
        if (newLibraryRank >= 4 && dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS) > 0)
        {
          unlockMessage = unlockMessage + " \n \n Finally, your Library is expansive enough to open your Foomwardens ^3Research Station^7.";
          dmGazetteer.GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS, 1);
        }
        dmGazetteer.academyRewardsInfo.Enqueue(unlockMessage);
        // Rewards are generated from the rank before the books were added, passed in as
        // iLibraryRankAtStart.
        dmGazetteer.GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum.LIBRARY, this.iLibraryRankAtStart);
      }
      // A running total of exactly 1 means this was the academy's first book ever.
      if (iNumUnlocked == 1) headmasterResponse = "Outstanding! The first of many I hope. " + bookReplaceResponse;
      else
      {
        headmasterResponse = "Thank you very much. That makes " + iNumUnlocked.ToString() + " books turned in!" + bookReplaceResponse;
      }
      dialog.dialogInstigator = this;
      dialog.strDialogText = headmasterResponse;
      dialog.iNumResponses = 1;
      dialog.dialogResponses[0] = "I'm basically a Tome Raider! Ha!";
      theGame.displayInventoryList.Clear();
      dmAudio.DuckMusic();
      dmAudio.PlayFX("academy_turnin");
      dmAudio.UnDuckMusic(3);
      theGame.SaveGazetteerData();
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Reports whether the hero holds any academy item. Items flagged bRemove are treated as gone,
    /// so relics already handed over earlier in the chain are not counted again.
    /// </summary>
    public bool DoesHeroHaveAcademyItems(dmGame theGame)
    {
      foreach (var item in theGame.dungeonMans.GetInventoryList())
      {
        if (item is dmAcademyItem && !item.bRemove)
          return (true);
      }
      return (false);
    }

    /// <summary>
    /// Returns the first live academy item through outItem and uses the return value to choose the
    /// turn-in path: true means bulk, false means single. Metal caches and knight essences are
    /// always single, even if stackable, because the single path is what credits metal and
    /// essences. Stackable items and blueprints go bulk. outItem is null only when no live academy
    /// item exists.
    /// </summary>
    public bool GetNextAcademyItemForTurnIn(dmGame theGame, out dmAcademyItem outItem)
    {
      foreach (var item in theGame.dungeonMans.GetInventoryList())
      {
        if (item is dmAcademyItem && !item.bRemove)
        {
          outItem = (dmAcademyItem)item;
          if(outItem.ArchetypeName.Contains("metal_cache"))
          return false;
            if (outItem.ArchetypeName.Contains("essence_knight"))
            return false;
          if (outItem.bCanBeStacked == true ||
            (outItem is dmBlueprintItem))
            return true;
          return false;
        }
      }
      outItem = null;
      return (false);
    }

    /// <summary>
    /// The reveal happens once: it needs Bannermans to still be locked and at least 3 BANNERMANS
    /// unlocks.
    /// </summary>
    private bool ReadyToFirstTeachBannermans()
    {
      return (!dmGazetteer.bBannermansUnlocked
        && dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.BANNERMANS) >= 3);
    }

    /// <summary>
    /// Shows one page of the first graduate's intro, chosen by iNewCampaignDialogStep. The intro
    /// flag is set at once, so leaving partway through does not restart the intro on the next
    /// encounter. The "newhero" handler advances the page and only continues on response 0, so
    /// choosing response 1 on page 0 skips the rest.
    /// </summary>
    private void ShowBrandNewCampaignDialog(dmGame theGame)
    {
      var dialog = new dmDialogBox();
      theGame.dungeonMans.bHeardIntroductoryTalk = true;
      strCurrentConversation = "newhero";

      string tempstring = "";
      switch (iNewCampaignDialogStep)
      {
        case 0:
          tempstring = "Congratulations, " + strHeroName +
            ", as the first graduate of the Dungeonmans Academy there is much that rests upon your shoulders.";
          tempstring += "\n \n This wild, untamed world is yours to explore, wander, and protect. Before you go, I can offer some exceedingly brief words of advice to nudge you in the right direction. Do you care to hear them?";
          dialog.dialogResponses[0] = "Please, I'm all ears.";
          dialog.dialogResponses[1] = "No thanks Headmaster, I'm ready for adventure!";
          dialog.iNumResponses = 2;
          break;

        case 1:
          tempstring = strHeroName + ", know these things well. First, ^3danger lies to the East and South^7. The farther you go, the darker and more cunning your foes become.";
          tempstring += "\n \n As you venture far from civilization, know also that the danger will increase. If you grow too bold and are surrounded by foes you are not equal to, none can save you but yourself.";

          dialog.dialogResponses[0] = "Surely there is more to the world than wild beasts?";
          dialog.iNumResponses = 1;
          break;

        case 2:
          tempstring = "In the farthest corner of the land lives the ^9Dread Purpleonians^7, a vile race that is the enemy of all good men. What twisted master they serve is unknown to us, but there is no doubt that ";
          tempstring += "the ^9Dread Purpleonians^3 are the greatest known threat^7 and should be crushed once and for all. Should you keep your wits, and fortune smile, perhaps the crusher shall be you.";
          tempstring += "\n \n \n \n But let us not get ahead of ourselves.";
          dialog.dialogResponses[0] = "The ^9Dread Purpleonians^7 are the greatest threat, got it.";
          dialog.iNumResponses = 1;
          break;

        case 3:
          tempstring = "This academy is your home, and you are always welcome here. Should you find any ^3Academy Artifacts, bring them back here post haste!^7";
          tempstring += " They will provide benefit not only for yourself, but for other students who graduate here should you fall. Our Academy grows through your efforts alone.";
          tempstring += "\n \n As it so happens, there's an ^3Academy Artifact^7 just outside our walls. A stinking flock of Scrobolds invaded our halls in the dead of night and made off with our only ";
          tempstring += "^3Triple Coiled Decalcinator^7, the heart of our Alchemy Lab. If you happen to stumble across it in your travels, ^3Return it to me.^7";
          dialog.dialogResponses[0] = "A quest! I love quests!";
          dialog.iNumResponses = 1;
          break;

        case 4:
          tempstring = "No, dear " + strHeroName + ", there are ^7no great quests set before you.^3 Your path is your own^7, and where it takes you none can say. Seek not guidance from humble townsfolk or snooty lords. A Dungeonmans builds legends alone.";
          dialog.dialogResponses[0] = "I understand. Thank you!";
          dialog.iNumResponses = 1;
          break;
          
        case 5:
          tempstring = "That is all I have for you. Should you seek yet more advice, visit the ^3Wall of Text^7 just down the hall from here. Knowledge everlasting, should you choose to endure it.";
          tempstring += "\n \n Go now! Adventure with courage and fire in your heart. Make the Order of Dungeonmens proud!";
          dialog.dialogResponses[0] = "I will!";
          dialog.iNumResponses = 1;
          break;

        // Past the last page nothing is spawned, which ends the chain.
        default:
          return;
      }
      dialog.dialogInstigator = this;
      dialog.strDialogText = tempstring;
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Shows one page of the shorter intro for later heroes. The "anotherhero" handler advances the
    /// page and only shows the next one when response 1 is chosen. On page 0, a response 1 exists
    /// only when faculty UPGRADES are unlocked.
    /// </summary>
    private void ShowNewHeroAfterTheFirstDialog(dmGame theGame)
    {
      var dialog = new dmDialogBox();
      strCurrentConversation = "anotherhero";
      theGame.dungeonMans.bHeardIntroductoryTalk = true;
      string tempstring = "";
      switch (iNewHeroDialogStep)
      {
        case 0:
          tempstring = "Congratulations, " + strHeroName + ", for you are the next bold graduate from this great Dungeonmans Academy. Your teachings are now complete, though there is always the ^3Wall of Text^7 should you need a refresher.";
          // The special-training branch is offered only once some UPGRADES unlock exists. Without
          // one, page 0 has a single reply.
          if (dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.UPGRADES) > 0)
          {
            tempstring += "\n \n However, if you'd like some advanced training and secret knowledge gleaned from the efforts of Dungeonmens prior, tour the academy and ask the instructors for help. This is a ^3one time offer,^7, ";
            tempstring += "once you leave the Academy for the great wilds, the special training will no longer be available to you.";
            dialog.dialogResponses[0] = "As you say, Headmaster. To adventure!";
            dialog.dialogResponses[1] = "What do you mean special training?";
            dialog.iNumResponses = 2;
          }
          else
          {
            dialog.dialogResponses[0] = "As you say, Headmaster. To adventure!";
            dialog.iNumResponses = 1;
          }
          tempstring += "\n \n Avenge those who have fallen before you! Stride the land and tame the darkness. It falls upon you to quell the clamor of violent beasts and ease the wicked of their lives.";
          break;

        case 1:
          tempstring = "Dungeonmens before you have brought ^3Academy Artifacts^7 back here, and we have put them to good use. As the campus grows, so does the knowledge it can provide to our newest recruits. ";
          tempstring += "Normally, a Dungeonmans sets forth with basic training and the bare essentials, with the mysteries of arcane potions and ancient implements of magic unsolved. ";
          tempstring += "If you so desire, some of the faculty here may have answers to parts of these riddles, or training above and beyond the basics. None of it is mandatory, the choice is yours.";
          dialog.dialogResponses[0] = "I can visit some of the faculty to get a leg up on skills and item identification. Got it!";
          dialog.iNumResponses = 1;
          break;

        case 2:
          tempstring = "Either way, brave " + strHeroName + ", we're all behind you and hope you'll do us proud. The long history of Dungeonmens smiles down upon you this day. Go get 'em!";
          dialog.dialogResponses[0] = "I can't wait!";
          dialog.iNumResponses = 1;
          break;

        default:
          return;
      }

      dialog.dialogInstigator = this;
      dialog.strDialogText = tempstring;
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Fallback when no relic is left to cash in. The "nevermind" key has no case, so dismissing it
    /// goes only to the base handler.
    /// </summary>
    private void ShowYouDontHaveAcademyItemsDialog()
    {
      dmGame theGame = dmUtilities.theGame;
      var dialog = new dmDialogBox();
      theGame.dungeonMans.bHeardIntroductoryTalk = true;
      string headmasterResponse = null;
      headmasterResponse = "I'm sorry " + strHeroName + ", but it looks like you don't have any relics for the Academy in those bags of yours.";
      dialog.iNumResponses = 1;
      dialog.dialogResponses[0] = "Oh, alright.";
      strCurrentConversation = "nevermind";
      dialog.dialogInstigator = this;
      dialog.strDialogText = headmasterResponse;
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Lists the hero's books and asks for confirmation before CashInAllBooks runs. The names are
    /// joined in English style: [A] gives "A?", [A,B] gives "A, and B?", and [A,B,C] gives "A, B,
    /// and C?".
    /// </summary>
    private void ShowTurnInBooksDialog(dmGame theGame)
    {
      var dialog = new dmDialogBox();
      theGame.dungeonMans.bHeardIntroductoryTalk = true;
      string headmasterResponse = null;
      theGame.FillInventoryListWithItems(typeof(dmConsumable), true);
      List<string> names = new List<string>();
      foreach (var item in theGame.displayInventoryList)
      {
        dmConsumable temp = (dmConsumable)item.myItem;
        if (temp.itemType == "book")
        {
          names.Add(temp.Name);
        }
      }
      // With no books, the key becomes "nevermind" and no turn-in can follow.
      if (names.Count == 0)
      {
        headmasterResponse = "That's quite noble of you, " + strHeroName + ", but you don't have any books right now to turn in.";
        dialog.iNumResponses = 1;
        dialog.dialogResponses[0] = "Oh, alright.";
        strCurrentConversation = "nevermind";
      }
      else
      {
        headmasterResponse = "Wonderful! I'm sure the High Libromancer will accept these books with genuine gratitude and sincerity. \n\n Are you ready to surrender your copies of ";
        for (int i = 0; i < names.Count; i++)
        {
          headmasterResponse = headmasterResponse + names[i];
          if (i == names.Count - 1)
            headmasterResponse = headmasterResponse + "?";
          else if (i == names.Count - 2)
            headmasterResponse = headmasterResponse + ", and ";
          else headmasterResponse = headmasterResponse + ", ";
        }
        dialog.iNumResponses = 2;
        dialog.dialogResponses[0] = "Yes, please take them!";
        dialog.dialogResponses[1] = "No, not yet, sorry.";
        // Under "turn_in_books", only response 0 ("Yes") calls CashInAllBooks.
        strCurrentConversation = "turn_in_books";
      }
      dialog.dialogInstigator = this;
      dialog.strDialogText = headmasterResponse;
      theGame.SpawnDialog(dialog);
    }

    private void ShowAcademyUnlocks(dmGame theGame)
    {
      theGame.AddStringToLog("And here they are, jib jiba bla jibba bla");
    }

    /// <summary>
    /// One step of the relic chain, reached from visit option 2 and from each "cash in academy
    /// item" response. Special archetypes go to their own dialogs, and everything else goes bulk or
    /// single according to GetNextAcademyItemForTurnIn. Afterwards it checks whether the alchemy
    /// lab grew during this visit.
    /// </summary>
    private void HandlePotentialTurnInOfAcademyItem(dmGame theGame)
    {
      if (DoesHeroHaveAcademyItems(theGame))
      {
        dmAcademyItem aitem;
        bool bThis_is_a_bulk_cash_in = GetNextAcademyItemForTurnIn(theGame, out aitem);
        if (aitem != null)
        {

          // The museum question comes first, unless the player already declined it this encounter.
          if (aitem.ArchetypeName == "academyitem_priceless_artifact" && !bIgnorePricelessArtifact)
          {
            SpawnSpecialPricelessArtifactDialog(aitem);
          }
          else if (aitem.ArchetypeName == "academyitem_foomwardens")
          {
            SpawnSpecialFoomwardensDialog(aitem);
          }
          else if (aitem.ArchetypeName == "academyitem_mystery_egg")
          {
            // The mystery egg adds a POULTRY unlock and faculty member, then prompts an academy
            // reload to show the result.
            PrepareToReloadAcademy("^o" + aitem.Name + "^7 \n \n " + aitem.strTurnInText);
            var u = "Professor Hatch, Ovomanser, has joined the Academy faculty. Find him ^3 to the right of the Battlemaster^7 and learn all about the magic of eggs and ^3Battle Poultry^7";
            dmGazetteer.academyRewardsInfo.Enqueue(u);
            dmGazetteer.academyProgress.AddUnlock(AcademyProgressData.AcademyUnlocksEnum.POULTRY, aitem);
            dmGazetteer.GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum.POULTRY, 1);
            aitem.RemoveMeFromGame(dmUtilities.theGame);
          }
          else if (aitem.ArchetypeName == "academyitem_pig_farm_license")
          {
            PrepareToReloadAcademy("^o" + aitem.Name + "^7 \n \n " + aitem.strTurnInText);
            var u = "Dr. Hayseed Farmswell, Professor of Porcine Procurement, has joined the Academy faculty! Find him ^3 hanging out near the Poultry corral ^7 and purchase pigs from him whenever you like";
            dmGazetteer.academyRewardsInfo.Enqueue(u);
            // The pig farm license calls SetUnlockIfNotGreater with 2 instead of adding an unlock,
            // then also prompts a reload.
            dmGazetteer.academyProgress.SetUnlockIfNotGreater(AcademyProgressData.AcademyUnlocksEnum.PIGFARM, 2);
            aitem.RemoveMeFromGame(dmUtilities.theGame);
          }
          else if (bThis_is_a_bulk_cash_in)
          {
            CashInAcademyItemBulk(theGame, theGame.dungeonMans, aitem.ArchetypeName);
          }
          else
          {
            CashInAcademyItem(theGame, aitem);
          }
        }
        int newUnlockCount =
        dmGazetteer.academyProgress.GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST);

        // Fires when the alchemy count differs from the visit-start snapshot and is at most 3. For
        // example, going from 1 to 2 gives "level 2" and potions up to tier 2 pre-identified,
        // while 3 also unlocks the chemistress sprite. The reload prompt spawns after the turn-in
        // dialog and sets "reloadacademy" last, so the next answer reloads the academy instead of
        // continuing the chain.
        if (!dmFiniteDungeon.bInfiniteDungeonMode && (iAlchemyRankAtStart != dmGazetteer.academyProgress.
          GetUnlockCount(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST)) && newUnlockCount <= 3)
        {
          PrepareToReloadAcademy("Well it seems like we've got some new supplies for the Alchemy Lab! Let's put those to use right now!");
          string unlockMessage = "You have expanded the Alchemy Lab to level " + newUnlockCount.ToString();
          if (newUnlockCount == 3)
          {
            unlockMessage = unlockMessage + ", the best it can possibly be! Congratulations! You've unlocked the Grand Chemistress sprite for future Dungeonmens in this Academy!";
            theGame.AddUnlockedHeroSprite("chemistress");
          }
          else
          {
            unlockMessage = unlockMessage + "!";
          }
          unlockMessage = unlockMessage + " \n\n Future graduates can visit the Alchemy Lab to have potions up to tier " + newUnlockCount.ToString() + " pre-identified. Also, there are bonus potions waiting for you in the Academy War Chest!";

          dmGazetteer.academyRewardsInfo.Enqueue(unlockMessage);
          // Rewards are generated from the count at the start of the visit.
          dmGazetteer.GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum.ALCHEMIST, this.iAlchemyRankAtStart);
        }
      }
      else if (bHaveCollectedMetalThisConversation == false)
      {
        ShowYouDontHaveAcademyItemsDialog();
      }
    }

    /// <summary>
    /// Dispatches the player's choice according to strCurrentConversation, then passes it to the
    /// base handler. The "museum" case returns early because its decline path recurses into this
    /// method, and that nested call already runs the base handler once.
    /// </summary>
    public override void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor = null)
    {
      switch (strCurrentConversation)
      {
        case "considering_retirement":
          HandleResponseForConsideringRetirement(iResponseNum);
          break;
        case "considering_purchase_of_deed":
          HandleResponseForConsideringPurchaseOfDeed(iResponseNum);
          break;
        case "considering_retire_to_teach":
          this.HandleResponseForRetireToTeach(iResponseNum);
          break;
        case "considering_retire_to_adventure":
          this.HandleResponseForRetireToAdventure(iResponseNum);
          break;
        case "newhero":
          iNewCampaignDialogStep++;
          if (iResponseNum == 0)
          {
            ShowBrandNewCampaignDialog(theGame);
          }
          break;
        case "anotherhero":
          iNewHeroDialogStep++;
          if (iResponseNum == 1)
          {
            ShowNewHeroAfterTheFirstDialog(theGame);
          }
          break;
        case "visiting":
          // Outside infinite mode during the Halloween event, option 0 is the ghost question.
          // Otherwise option 0 just ends the visit.
          if (iResponseNum == 0 && !dmFiniteDungeon.bInfiniteDungeonMode)
          {
            if (theGame.dungeonMans.GetScriptVar_String("is_halloween") == "true" && theGame.dungeonMans.GetScriptVar("have_defeated_horseless_headsmans") != "true")
            {
              TalkAboutHorselessHeadsmans();
              break;
            }
          }
          if (iResponseNum == 1)
          {
            ShowTurnInBooksDialog(theGame);
          }
          else if (iResponseNum == 2)
          {
            HandlePotentialTurnInOfAcademyItem(theGame);
          }
          else if (iResponseNum == 3)
          {
            // Identify-all plays a poof effect at the headmaster's location. It passes whether the
            // academy_no_id modifier is active to IdentifyEntireInventory.
            theGame.SpawnEmitterFromArchetype("summoning_poof").Location = Location;
            dmAudio.PlayFX("poof_appear");
            bool bNoIDFromFortuneTellers = dmPay2Lose.GetModifier(EPay2LoseModifiers.academy_no_id) > 0;
            theGame.dungeonMans.IdentifyEntireInventory(bNoIDFromFortuneTellers);
          }
          else if (iResponseNum == 4)
          {
            ShowRemakeOverworldDialog();
          }
          else if (iResponseNum == 5)
          {
            ShowConsiderRetirementDialog();
          }
          break;
        case "cash in academy item":
          HandlePotentialTurnInOfAcademyItem(theGame);
          break;
        case "reloadacademy":
          // Reloads the academy map. It spawns a default gateway aimed at the academy world, area
          // data and save slot, and flags a map change that the game performs later in the frame.
          theGame.currentActivatedGateway = (dmGateway)theGame.SpawnActorFromArchetype("default_gateway");
          theGame.currentActivatedGateway.worldArchetypeToLoad = "dmAcademy";
          theGame.currentActivatedGateway.areaGenerationData = "academy_data";
          theGame.currentActivatedGateway.saveName = "dungeonmans_academy";
          theGame.bChangeMapThisFrame = true;
          break;
        case "museum":
          // Keeping the artifact for the museum records it as a MONSTERKNOWLEDGE unlock, founds
          // the museum, and prompts a reload. If the hero holds several artifacts, only the last
          // one found in the inventory is used.
          if (iResponseNum == 0)
          {
            dmAcademyItem mf = null;
            foreach (var item in theGame.dungeonMans.GetInventoryList())
            {
              if (item.ArchetypeName == "academyitem_priceless_artifact")
              {
                mf = (dmAcademyItem)item;
              }
            }
            if (mf != null)
            {
              dmGazetteer.academyProgress.AddUnlock(AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE, mf);
              mf.RemoveMeFromGame(theGame);
              dmAudio.DuckMusic();
              dmAudio.PlayFX("academy_turnin");
              dmAudio.UnDuckMusic(3);
              theGame.SaveGazetteerData();
              PrepareToReloadAcademy("You made the right call. Now all we need is a museum to store this in. Here, close your eyes!");
              string s = "Congratulations, you have founded The Dungeonmans Academy Museum! Now you and all future graduates will gain ^3Monster Knowledge^7 for each enemy defeated in battle. ";
              s += "^3Monster Knowledge^7 will let you see more detailed information about your enemies in the field, as well as provide you with an edge in combat. When your knowledge reaches a ";
              s += "certain point, you'll generate a ^oBook of True Things^7, a collection of indisputable facts you can return to the Headmaster to ensure all future graduates share in your wisdom.";
              dmGazetteer.academyRewardsInfo.Enqueue(s);
              dmGazetteer.GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum.MONSTERKNOWLEDGE, 0);
            }

          }
          else
          {
            theGame.AddStringToLog("^3Headmaster Crushfeld^7 sighs and tosses you back your ^oPriceless and Rare Artifact^7.");
            // On decline, the ignore flag is set and the chain re-enters under "cash in academy
            // item", so the remaining relics are still processed and the artifact is not asked
            // about again.
            bIgnorePricelessArtifact = true;
            strCurrentConversation = "cash in academy item";
            this.ProcessDialogResponse(iResponseNum, theGame);
          }
          return;
        case "turn_in_books":
          if (iResponseNum == 0)
          {
            CashInAllBooks(theGame);
          }
          break;
        case "bannermans_skip_explanation":
          // Bannermans is unlocked as soon as the reveal is answered, whichever option is picked.
          // The following pages only add story.
          dmGazetteer.UnlockBannermans();
          if (iResponseNum == 0)
            BannermansDialog_Explain01();
          else
            theGame.AddStringToLog("^3Headmaster Crushfeld sighs: ^7'So be it, " + theGame.strPlayerName + ", just don't stick yourself on those polearms.'");
          break;
        case "bannermans_explain01":
          // Each story page continues on response 0. Any other response ends the chain with a log
          // line instead of another dialog.
          if (iResponseNum == 0)
            BannermansDialog_Explain02();
          else
            theGame.AddStringToLog("^3Headmaster Crushfeld sighs: ^7'So be it, " + theGame.strPlayerName + ", just don't stick yourself on those polearms.'");
          break;
        case "bannermans_explain02":
          if (iResponseNum == 0)
            BannermansDialog_Explain03();
          else
            theGame.AddStringToLog("^3Headmaster Crushfeld sighs: ^7'So be it, " + theGame.strPlayerName + ", just don't stick yourself on those polearms.'");
          break;
        case "bannermans_explain03":
          if (iResponseNum == 0)
            BannermansDialog_Explain04();
          else
            theGame.AddStringToLog("^3Headmaster Crushfeld sighs: ^7'So be it, " + theGame.strPlayerName + ", just don't stick yourself on those polearms.'");
          break;
        case "bannermans_explain04":
          theGame.AddStringToLog("^3Headmaster Crushfeld smiles: ^7'You already have, " + theGame.strPlayerName + ".'");
          break;
      }
      base.ProcessDialogResponse(iResponseNum, theGame);
    }

    /// <summary>
    /// Shows a one-reply message and sets the key to "reloadacademy", so the reply triggers the
    /// gateway reload in ProcessDialogResponse. Callers queue their reward text in
    /// academyRewardsInfo separately.
    /// </summary>
    private void PrepareToReloadAcademy(string strMessage)
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 1;
      dialog.strDialogText = strMessage;
      dialog.dialogResponses[0] = "Sounds good!";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_ResetAcademy;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "reloadacademy";
    }

    /// <summary>
    /// Asks whether the priceless artifact goes to the museum. The "museum" key routes response 0
    /// to keep it and any other response to decline.
    /// </summary>
    private void SpawnSpecialPricelessArtifactDialog(dmItem d)
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "My word! Look how historical and significant this rare artifact is! Surely you see the value in such a find.";
      dialog.dialogResponses[0] = "It belongs in a museum!";
      dialog.dialogResponses[1] = "Gotta think short term, I'm probably gonna die in the next dungeon anyway. I'll pawn this at the next shop I come across and get PAID.";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_AcademyRewards;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "museum";
    }

    /// <summary>
    /// Handles the Foomwardens crate. With library rank 4 or more, it opens the research station
    /// and prompts a reload. Otherwise it explains that the library must grow and continues the
    /// turn-in chain. Either way a FOOMWARDENS unlock is recorded and the crate removed, and that
    /// recorded unlock lets CashInAllBooks open the station once the library reaches rank 4.
    /// </summary>
    private void SpawnSpecialFoomwardensDialog(dmItem item)
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.strDialogText = "What? Impossible! The Foomwardens are nothing but a faint rumor in the most ancient of texts-- and you brought back a literal CRATE full of books?\n ";
      dialog.strDialogText += "This may be the most important research our Academy has ever undertaken. ";
      if (dmGazetteer.academyProgress.GetLibraryRank() >= 4)
      {
        dialog.strDialogText += "\n \n ^3Our Library is ready^7. We have enough reference material to make sense of this new lore. I'll set up a ^3Research Station^7 right away!";
        dialog.iNumResponses = 1;
        dialog.dialogResponses[0] = "Oh boy, research! That's way better than fighting monsters and scooping up loot.";
        dmUtilities.theGame.SpawnDialog(dialog);
        dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_ResetAcademy;
        strCurrentConversation = "reloadacademy";
        string unlockMessage = "The Academy now has a ^3Research Station^7. Use this room to research new locations to chase down information on the ^oFoomwardens^7, and eventually unlock secrets of great power!";
        dmGazetteer.GenerateAcademyRewards(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS, 1);
        dmGazetteer.academyRewardsInfo.Enqueue(unlockMessage);
      }
      else
      {
        dialog.strDialogText += "\n \n ^3We need to expand our Library^7. Without a solid base of knowledge and reference materials, we won't be able to make much progress with these mysteries.";
        dialog.iNumResponses = 1;
        dialog.dialogResponses[0] = "Great, I'll... loot more books so we have enough books to read the fancy books.";
        dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_AcademyRewards;
        dmUtilities.theGame.SpawnDialog(dialog);
        strCurrentConversation = "cash in academy item";
      }
      dmGazetteer.academyProgress.AddUnlock(AcademyProgressData.AcademyUnlocksEnum.FOOMWARDENS);
      item.RemoveMeFromGame(dmUtilities.theGame);
    }

    /// <summary>
    /// First page of the Bannermans story, which runs Reveal, Explain01, 02, 03 and 04. Each page
    /// sets the key that routes to the next one. Choosing response 1 on any page stops the story.
    /// </summary>
    private void BannermansDialog_Reveal()
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "About those books... it's true, I'm the last of the Bannermens, at least as far as I know. They were once a proud order of champions, lords and ladies who changed the course of history. ";
      dialog.strDialogText += "Is this something you'd like to hear more about?";
      dialog.dialogResponses[0] = "Yes, this is fascinating, tell me all about being a Bannermans!";
      dialog.dialogResponses[1] = "No thanks, and I appreciate you letting me get out of endless lines of dialog. Just unlock the Bannermans masteries for me and I'll be on my way.";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "bannermans_skip_explanation";
    }

    private void BannermansDialog_Explain01()
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "The power of Starlight is quite mysterious. In times of conflict, those of true stremf may find themselves empowered and protected by energy from the stars above. ";
      dialog.strDialogText += "None can ask for it, there's no one to cry out to, it just happens. Power begets power, Starlight does not uplift the meek or shield the defeated, but rather emboldens the conqueror and multiplies his force.";
      dialog.dialogResponses[0] = "Is this something you can teach here at the Academy?";
      dialog.dialogResponses[1] = "Ok Chief I've heard enough. Just unlock the Bannermans masteries for me and I'll be on my way.";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "bannermans_explain01";
    }

    private void BannermansDialog_Explain02()
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "Perhaps. Not everyone can handle the path of the Bannermans. You must engage in strict training with ^3Polearms^7, for they are conduit through which flows a Bannermans' power. ";
      dialog.strDialogText += "You must also study the stories of old, tales retold by the heraldry of mighty ^3Banners^7. These echoing reminders of history's triumphs will amplify your power while demoralizing and weakening your foes. ";
      dialog.strDialogText += "Starlight is taxing, and using these powers will test both your ^5Mana^7 and ^5Stamina^7 reserves. But through these powers you can accomplish so much.";
      dialog.dialogResponses[0] = "This sounds baller, why didn't we just open with this awesomeness instead of playing around with Yesterday's Knife?";
      dialog.dialogResponses[1] = "Ok Chief I've heard enough. Just unlock the Bannermans masteries for me and I'll be on my way.";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "bannermans_explain02";
    }

    private void BannermansDialog_Explain03()
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "Do not take this power lightly! The might of the stars is ^3difficult to master^7. Many unfortunate heroes have died in a cloud of confusion, not grasping the unique particulars ";
      dialog.strDialogText += "of polearm combat, surrounded by tattered banners they didn't fully understand. A veteran Bannermans understands the fullness of their power, and uses it wisely to stand against any number of foes.";
      dialog.dialogResponses[0] = "I'll take your warning to heart. But, Headmaster, why did you hide this history from us?";
      dialog.dialogResponses[1] = "Ok Chief I've heard enough. Just unlock the Bannermans masteries for me and I'll be on my way.";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "bannermans_explain03";
    }

    /// <summary>
    /// Last page, shown with the headmaster statue sprite. Its single reply only logs a closing
    /// line.
    /// </summary>
    private void BannermansDialog_Explain04()
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.instigatorSprites.Add(dmUtilities.theGame.theRenderer.GetSpriteByName("headmaster_statue_sprite"));
      dialog.bUseInstigatorSpriteList = true;
      dialog.iNumResponses = 1;
      dialog.strDialogText = "What does that statue say, 'Champion across a distant horizon'? A gift, from zealous, foolish students years past. I couldn't tell them no. But I will tell you that this 'Champion' was the ";
      dialog.strDialogText += "last mans standing, friend or foe, on the most terrible of days. There is peril in this world greater than soldiers and generals, malevolence beyond the reach of any number of common mens. ";
      dialog.strDialogText += "I learned that day that first lesson of the lonely journey to become a true Dungeonmans: they fight alone. Alone against the abyss, the sole flame in the boundless pitch of blackest night. ";
      dialog.strDialogText += "I came to this land to found the Dungeonmans Academy, to make sure that the lessons I paid so much to learn would be passed down to the heroes of the future.";
      dialog.dialogResponses[0] = "That's a hell of a story Headmaster, thank you for sharing. I'll do the Academy proud!";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
      strCurrentConversation = "bannermans_explain04";
    }

    /// <summary>
    /// Confirms creating a new overworld. The hero is set as the instigator while the headmaster's
    /// sprite is shown, and no conversation key is set. The choice is tagged only through the
    /// hero's dialogReason HERODR_NewOverworld, where response 0 means no and response 1 means yes.
    /// </summary>
    private void ShowRemakeOverworldDialog()
    {
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = dmUtilities.theGame.dungeonMans;
      dialog.instigatorSprites.Add(sprite);
      dialog.bUseInstigatorSpriteList = true;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "Here's what will happen if you do this: \n \n";
      dialog.strDialogText += " ^3An entirely new overworld will be generated and all lands undiscovered. \n";
      dialog.strDialogText += " ^3Fallen Dungeonmens you have not recovered will be forever lost. \n";
      dialog.strDialogText += " ^3All locations and any progress therein will be forever lost. \n \n";
      dialog.strDialogText += " ^7Are you ^osure^7 you want to abandon this world and create a new one?";
      dialog.dialogResponses[0] = "No, I've changed my mind.";
      dialog.dialogResponses[1] = "Yes, please create a new overworld.";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_NewOverworld;
      dmUtilities.theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Retirement menu, reachable from visit option 5 at level 10 and above. Responses 0 to 2 open
    /// the teach, tavern and wander sub-dialogs, and 3 closes the menu. The teach and wander
    /// sub-dialogs return here when declined.
    /// </summary>
    private void ShowConsiderRetirementDialog()
    {
      var hero = dmUtilities.theGame.dungeonMans;
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 4;
      dialog.strDialogText = "Retire from adventuring and let a new Dungeonmans take your place? " +
        "Well you've earned " + hero.iLevel.ToString() + " levels, so it's not like you haven't put some work in. ";
      dialog.strDialogText += "^1If you retire, you're done, " +
        "and a new Dungeonmans will take your place. No takebacks.^7 What did you have in mind?";
      dialog.dialogResponses[0] = "I'd like to teach here at the Academy.";
      dialog.dialogResponses[1] = "I'm going to retire and open a tavern somewhere.";
      dialog.dialogResponses[2] = "I'm just going to set out on my own, free from responsibility.";
      dialog.dialogResponses[3] = "Nevermind, I won't retire yet, there's too many more monsters asses left to kick.";
      strCurrentConversation = "considering_retirement";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Halloween side conversation. It sets the key to "", so its reply routes only to the base
    /// handler.
    /// </summary>
    private void TalkAboutHorselessHeadsmans()
    {
      var theGame = dmUtilities.theGame;
      strHeroName = theGame.dungeonMans.Name;
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      string tempstring = "Yes, I've noticed him. He just sort of shows up this time of year, and I'm not sure why. He doesn't ever leave the road down there, and I don't leave this room, so he and I may never speak. Tragic.";
      tempstring += " ^n^nAh, you could talk to ^3Speed Diggin' Pete^7 over by the Graveyard! He loves dead things, I'm sure he knows more than I.";
      dialog.strDialogText = tempstring;
      dialog.iNumResponses = 1;
      dialog.dialogResponses[0] = "Check with Speed Diggin' Pete, got it. Thanks Headmaster!";
      strCurrentConversation = "";
      theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Clears the key before opening a sub-dialog, so the sub-dialog's own key takes over. Response
    /// 3 leaves nothing pending.
    /// </summary>
    private void HandleResponseForConsideringRetirement(int iResponseNum)
    {
      strCurrentConversation = "";
      var hero = dmUtilities.theGame.dungeonMans;

      switch (iResponseNum)
      {
        case 0:
          ShowRetireToTeachDialog();
          break;
        case 1:
          ShowRunATavernDialog();
          break;
        case 2:
          ShowRetireToAdventureDialog();
          break;
        case 3:
          break;
      }
    }

    /// <summary>
    /// Trades exactly 30 purloined inventory for a deed, but only on response 0 and only if at
    /// least 30 are held. Otherwise nothing happens and no message is shown. The deed is tossed
    /// onto a nearby tile, and victory music plays before the level's own background track is
    /// queued, when the level has generation data.
    /// </summary>
    private void HandleResponseForConsideringPurchaseOfDeed(int iResponseNum)
    {
      strCurrentConversation = "";
      dmGame theGame = dmUtilities.theGame;
      var hero = theGame.dungeonMans;
      switch (iResponseNum)
      {
        case 0:
          // they only get the deed if they can give up the items
          if (hero.GetItemQuantity("item_purloined_inventory") >= 30)
          {
            // Removes the items one at a time, 30 times, since each call takes out a single item.
            for (int i = 0; i < 30; i++)
            {
              hero.RemoveItemFromInventory("item_purloined_inventory");
            }
            dmItem deedToTavern = theGame.SpawnItemFromArchetype("deed_of_innsmanship");
            WorldTile tileForLoot = dmUtilities.GetSuitableNearbyTileForLootToss(this.Location);
            dmUtilities.TossLoot(this.Location, tileForLoot.Location, deedToTavern, false);
            dmAudio.StopMusic();
            dmAudio.PlayTrack(TrackListing.dungeon_victory_01);
            if (theGame.theCurrentLevel.genData != null)
            {
              dmAudio.QueueTrack(theGame.theCurrentLevel.genData.trackBGM);
            }
          }
          break;
      }
    }

    /// <summary>
    /// Response 1 is the confirming "Yes". Response 0 goes back to the retirement menu instead of
    /// closing it.
    /// </summary>
    private void HandleResponseForRetireToTeach(int responseNum)
    {
      if (responseNum == 1)
      {
        dmUtilities.theGame.RetireCurrentHeroToTeachAtAcademy();
      }
      else
      {
        ShowConsiderRetirementDialog();
      }
    }

    private void HandleResponseForRetireToAdventure(int responseNum)
    {
      if (responseNum == 1)
      {
        dmUtilities.theGame.RetireCurrentHeroToBeAdventurer();
      }
      else
      {
        ShowConsiderRetirementDialog();
      }

    }

    private void ShowRunATavernDialog()
    {
      var hero = dmUtilities.theGame.dungeonMans;
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "Your very own Tavern! Well that's a great idea. " +
 "You'll need supplies first, I don't think you can get started " +
        "without ^o30 Purloined Inventory^7 in your backpack. ";
      dialog.strDialogText += "Here's what will happen if you do this: \n \n";
      dialog.strDialogText += " ^3You'll receive a ^3Deed of Innsmanship^7 you may use to place your Tavern in the world. \n";
      dialog.strDialogText += " Your inventory currently will be for sale, at regular prices, for future Dungeonmens. \n";
      dialog.strDialogText += " If you create a new Overworld, your Tavern will remain, but in a new location. \n \n";
      dialog.strDialogText += " ^3Would you like to trade 30 Purloined Inventory for a Deed of Innsmanship?^7";
      int purloinedAmount = hero.GetItemQuantity("item_purloined_inventory");
      if (purloinedAmount >= 30)
      {
        dialog.dialogResponses[0] = "I have the items and would like to trade!";
      }
      else if (purloinedAmount > 2)
      {
        dialog.dialogResponses[0] = "Aw, crap. I only have " + purloinedAmount.ToString() + " Purloined Inventories.";
      }
      else
      {
        dialog.dialogResponses[0] = "Yeah I'm really hurting for Purloined Inventories. Let me go fix that.";
      }
      dialog.dialogResponses[1] = "That's a great offer, I'll consider it.";
      this.strCurrentConversation = "considering_purchase_of_deed";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Response 1 confirms and calls RetireCurrentHeroToTeachAtAcademy through the
    /// "considering_retire_to_teach" key. Response 0 reopens the retirement menu.
    /// </summary>
    private void ShowRetireToTeachDialog()
    {
      var hero = dmUtilities.theGame.dungeonMans;
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "The Academy can always use more veteran faculty. If you ^3retire to teach^7, you will join the ranks of the educators here, dead and alive both. You will teach a Mastery that you have placed at least three Mastery Points in. You'll also have immediate tenure! What do you say?";
      dialog.dialogResponses[0] = "On second thought, I'm going to keep on adventuring.";
      dialog.dialogResponses[1] = "^3Yes^7, I will retire to teach.";
      this.strCurrentConversation = "considering_retire_to_teach";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
    }

    /// <summary>
    /// Same confirm-or-return pattern as the teaching dialog, routed through
    /// "considering_retire_to_adventure" to RetireCurrentHeroToBeAdventurer.
    /// </summary>
    private void ShowRetireToAdventureDialog()
    {
      var hero = dmUtilities.theGame.dungeonMans;
      var dialog = new dmDialogBox();
      dialog.dialogInstigator = this;
      dialog.iNumResponses = 2;
      dialog.strDialogText = "The weight upon a Dungeonmans is indeed heavy, and perhaps can only be carried for so long. If you wish, you may hand off the mantle of responsibility to a new graduate, and simply wander the land. Your story changes, and a new hero will come to light. But who knows, the world is full of mystery and wonder, perhaps you may yet again one day find yourself in service to the Academy. What do you say?";
      dialog.dialogResponses[0] = "On second thought, I'm will continue my service to the Academy.";
      dialog.dialogResponses[1] = "^3Yes^7, I will retire to adventure on my own.";
      this.strCurrentConversation = "considering_retire_to_adventure";
      dmUtilities.theGame.dungeonMans.dialogReason = HeroDialogReason.HERODR_JustADialog;
      dmUtilities.theGame.SpawnDialog(dialog);
    }
  }
}
