namespace DungeonMans
{
    using Microsoft.Xna.Framework;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;

    /// <summary>
    /// Any world object that moves around the level or otherwise has "inner life" and thus acts.
    /// </summary>
    public class dmActor : dmObject
    {
        public dmActor()
        {
            this.bDebugMode = false;
            this.iLightRadius = 0;
            this.bBlockSameArchetype = true;
            anchoredEffects = new List<dmParticleEffect>();
            anchoredEmitter = new List<dmEmitter>();
            // -1 means the actor has no room.
            assignedRoom = -1;
            bBlockLOS = false;
            glowEffectTimer = 0;
            bDontDrawMe = false;
            // The first chatter comes after 10 to 49 rounds, assuming RandomInt is non-negative.
            iRoundsTillChatter = 10 + dmUtilities.RandomInt() % 40;
        }

        public string spriteName;
        public dmSprite sprite;
        public int spriteXVariance;
        protected string disguiseSpriteName = null;
        public dmGateway standingOnGateway;
        public bool bDebugMode ;// set via scripting, generally.
        public string strMaxHealth;
        public int health;
        public int maxHealth;
        public int baseHealth;
        public bool bCanTakeDamage;
        public bool bKilledAndNeedToHandleDeadEvent;
        public bool bDead;
        public bool bInSuspendedDeathCinemaState;
        public dmActor myKiller;
        public bool bNeverValidSelectableActorForPowers;
        public bool bMoveThruCreatures;
        public bool bDontDrawMe;
        public bool bSkipDrawingThisUpdate;
        private int iOldMoneyCopper;
        public bool bDontSave;
        public int iLightRadius;
        public bool bBlockLOS;
        public List<dmParticleEffect> anchoredEffects;
        public List<dmEmitter> anchoredEmitter;
        public dmObject objectConsumingMe;
        public float glowEffectTimer;
        public Color glowEffectColor;
        public bool bChampionGlowEffect; // wonky flag for champions and their minions/pets.
        public float fForcedGlowEffectScale = 0.0f;
        public bool bInvisible ; // heroes can see these fairly well, others cannot,in theory, see these at all.
        public LocValue preSpecialMovementLocation;

        /// <summary>
        /// Index into the tile array for the active level. Index may need to be updated when serializing
        /// the level, e.g. if we add or remove tiles, but at least this means we don't have trouble both
        /// saving and rebuilding the level if for some reason the number of tiles changes.
        /// </summary>
        public int assignedRoom;
        public string strIdleAnimation = "";
        public string strChatterTable = "";

        public int iVerticalOffsetFromBottomOfSprite;
        public int iHorizontalOffsetFromLeftOfTile = 0;

        public ActorSmoothMovement smoothMovement;
        private bool bIsMovingSmoothly;
        public bool bInForcedMovement;
        public int iRoundsTillChatter;
        protected bool bProcessedAmbientUpdateThisGameRound;

        public int iSelfDecayTimer = 0;
        public string strSelfDecay = "";

        public bool bDontSwapWithHero;
        public bool bCanNeverBeTossed;
        public bool bDrawUnderFogOfWar;   // used to be F5_Debug only but is also now used for ghosts on the ghost map.
        public bool bDrawOnlyBorder;  // used by retirement home for white signifying the heros old dungeon levels.

        // Sprite rotation
        public bool bSpriteShouldRotate;
        public float spriteRotateSpeed;
        public float spriteRotationRads;

        // Actor Shake!
        public float fActorShake;

        public float fActorDrawScale;
        public int polymorhpicSprite_randomNumber;          // a random number determined by a constant seed based just on the serial number of this map tile.  NOT by level.
        public bool polymorphicSprite_cantBeMatched;          // during a specific level's generation (or load) phase, a sprite with this flag checks the cur levels arcs for a match. if theres one, this flag becomes true so we dont check again.
        public bool polymorphicSprite_bIsPolymorphic;

        public int iRevealedDespiteLOSRounds;

        /// <summary>Lives on this actor because its the one requesting the break and is most convenient.</summary>
        public Color edgeShaderColor;

        /// <summary>
        /// This is an interesting trick. Its a way to get around SMESHS which REALLY don't adjust well
        /// to weird viewangles, since they HAVE to be front-to-back (and can't fix this due to them
        /// being used for OCCULSION culling as well). Instead we can switch the graphical center to any 
        /// of 8 directions (or just vertical/horizontal whatever). Its solely a graphical effect.
        /// </summary>
        public float fJukeOffset = 0.0f;
        public CompassDirection dirJuke;
        public bool bBoopingNotJuking;   // the booping offset grows three times as fast, then shrinks back like a normal juke.

        #region Juggling

        /// <summary>Current juggling velocity. Accumulates.</summary>
        public float juggle_fVelocity;
        /// <summary>Launch juggling velocity (impetus) Should be high enough to lift off the loaded bean sprite.</summary>
        public float juggle_fHeight = 0.0f;
        /// <summary>Jugling has been engaged. Blocks repeated use and other input.</summary>
        public bool juggle_bJuggleEngaged = false;
        /// <summary>If true, actor reverses direction during the juggle randomly every now and then. For treasure</summary>
        public bool juggle_bFlipDirs;
        /// <summary>For treasure</summary>
        public bool juggle_bUseJuggleHeightForCamera;
        #endregion

        public bool bBeingCarried;
        public List<WorldTile> orderedListOfTilesToBeThrownAt;

        /// <summary>Used by calamity boulder</summary>
        public bool bMarkedForCrushing;

        /// <summary>
        /// Hero scripts can store some variables with themselves. This could also be useful for Bortrand.
        /// </summary>
        Dictionary<string,dmScriptVar> _scriptVars;
        protected Dictionary<string,dmScriptVar> scriptVars {
            // The dictionary is created lazily on first access. EndOfTurnRecovery reads the
            // backing field directly so that it does not allocate one for actors with no
            // variables.
            get {return _scriptVars ?? (_scriptVars = new Dictionary<string, dmScriptVar>());}
        }

        /// <summary>Script function that will run when actor actually gets added to map</summary>
        public string script_runOnAddToWorld;
        public string script_runOnRemoveFromWorld;

        #region scripting interface
        /// <summary>
        /// Modify a stored variable by some delta, Add or subtract etc.
        /// probably should not be used to multiply floats.
        /// 
        /// returns amount computedValue.ie prev value delta. so you can store this in a local variable in the 
        /// script
        /// </summary>
        /// <param name="name">The variable name</param>
        /// <param name="delta">The delta to apply to set the variable to</param>
        /// <returns></returns>
        public int ModifyScriptVar_Int(string name, int delta)
        {
            dmScriptVar v = GetOrCreateVarInternal(name);
            // The cast unboxes. It throws if the stored value is not an int, including a new
            // variable whose GetValue is not a boxed int.
            int iValue = (int)v.GetValue(); // probably doesnt matter if it would be a boolean type. conversion while convert ok.
            iValue += delta;
            v.SetValue(iValue);
            return iValue;
        }

        /// <summary>See modifyScriptVar_Int</summary>
        public float ModifyScriptVar_Float(string name, float delta)
        {
            dmScriptVar v = GetOrCreateVarInternal(name);
            float fValue = (float)v.GetValue();
            fValue += delta;
            v.SetValue(fValue);
            return fValue;
        }


        public void SetScriptVar_Int(string strName, int iValue, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            dmScriptVar v = GetOrCreateVarInternal(strName);
            v.SetValue(iValue, action);
        }

        public void SetScriptVar_Float(string strName, float fValue, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            dmScriptVar v = GetOrCreateVarInternal(strName);
            v.SetValue(fValue, action);
        }

        public void SetScriptVar_String(string strName, string sValue, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            // Setting a null or empty string deletes the entry instead of storing it; removing a
            // name that is not present does nothing.
            if (string.IsNullOrEmpty(sValue))
            {
                // To delete an entry, just set the value to null or an empty string.
                if (scriptVars.ContainsKey(strName))
                {
                    scriptVars.Remove(strName);
                }
            }
            else
            {
                dmScriptVar v = GetOrCreateVarInternal(strName);
                v.SetValue(sValue, action);
            }
        }

        /// <summary>
        /// Utility function for making one variable for saving temporarily. Could use this for coins.
        /// </summary>
        /// <param name="strName"></param>
        /// <param name="storedObject"></param>
        /// <param name="action"></param>
        public void SetScriptVar_Object_WillNotSerialize(string strName, Object storedObject, dmScriptVar.EVarFlags_Action action = dmScriptVar.EVarFlags_Action.action_none)
        {
            dmScriptVar v = GetOrCreateVarInternal(strName);
            v.SetValue(storedObject, action);
        }

        /// <summary>
        /// Do a sanity check here.
        /// </summary>
        object GetScriptVar_Internal(string strName, dmScriptVar.EVarFlags_Type e)
        {
            dmScriptVar v;
            scriptVars.TryGetValue(strName, out v);
            // A missing variable returns null quietly so scripts can test whether a name exists. A
            // type mismatch logs an error and also returns null.
            if (v == null) { return null; /* Dont spam the logs with these. In some cases you want to know if a var exists or not (eg coins)*/ }
            if (v.flagType != e)
            {
                dmUtilities.theGame.AddStringToLog("^1SCRIPT ERROR: Requested '" + strName + "' as " + e + ", but it is actually a " + v.flagType + "^7", null);
                return null;
            }

            return v.GetValue();
        }

        public int GetScriptVar_Int(string strName)
        {
            object ret = GetScriptVar_Internal(strName, dmScriptVar.EVarFlags_Type.var_int);
            // A missing or wrongly typed int reads as 0, the same as a stored zero.
            if (ret == null) return 0;
            return (int)ret;
        }

        public float GetScriptVar_Float(string strName)
        {
            object ret = GetScriptVar_Internal(strName, dmScriptVar.EVarFlags_Type.var_float);
            if (ret == null) return 0.0f;
            return (float)ret;
        }

        public string GetScriptVar_String(string strName)
        {
            // Returns null when the name is missing or is not a string.
            return (string)GetScriptVar_Internal(strName, dmScriptVar.EVarFlags_Type.var_string);
        }

        /// <summary>
        /// Since an object var is saved temporarily, but wont be serialized, we get no fancy error checking here.
        /// </summary>
        public object GetScriptVar_Object(string name)
        {
            return GetScriptVar_Internal(name, dmScriptVar.EVarFlags_Type.var_object);
        }
        #endregion scripting interface

        private dmScriptVar GetOrCreateVarInternal(string strName)
        {
            dmScriptVar ret;
            scriptVars.TryGetValue(strName, out ret);
            if (ret == null)
            {
                ret = new dmScriptVar();
                scriptVars[strName] = ret;
            }
            return ret;
        }


        // Override of dmObject
        public override void AssignSprite(dmSprite _sprite)
        {
            sprite = _sprite;

            // When the sprite has more than one column, pick a random one in 0 .. iXVariance-1.
            if (_sprite.iXVariance > 1)
            {
                // Figure out which X row we're going to use
                this.spriteXVariance = ((dmUtilities.RandomInt() % sprite.iXVariance));
            }
        }

        /// <summary>
        /// This will keep the same draw size and everything else. but the hitbox and sprite can change.
        /// it will also change the sprite and name of this ACTOR for other comparison purposes.
        /// </summary>
        /// <param name="strDisguiseSpriteName"></param>
        public virtual void SetDisguiseSprite(string strDisguiseSpriteName, string  idleAnim = null)
        {
            // Hero disguise modified the hitbox; mimics and ghosts don't - it'd be nice to make them more like heroes one day,
            // but could break the game badly if you e.g. changed a goblin's hitbox and it wasn't on the new tile, etc etc etc.
            this.spriteName = sprite.Name;
            this.disguiseSpriteName = strDisguiseSpriteName;
            this.AssignSprite(dmUtilities.theGame.theRenderer.GetSpriteByName(this.disguiseSpriteName));
            if (!string.IsNullOrEmpty(idleAnim))
            {
                strIdleAnimation = idleAnim;
                sprite.PlayAnim(idleAnim, dmUtilities.theGame.theRenderer); // adds new anims to it.
            }
        }

        public virtual void ClearDisguiseSprite(bool bAndResetToDefault=true)
        {
            this.disguiseSpriteName = null;
            // Setting an empty string deletes this variable.
            this.SetScriptVar_String("suspended_disguise_anim", "", dmScriptVar.EVarFlags_Action.action_none);
            if (bAndResetToDefault)
                this.AssignSprite(dmUtilities.theGame.theRenderer.GetSpriteByName(this.spriteName));
        }

        public virtual void OnChosenForLookAtViaMouseOver()
        {
        }

        public override void InitFromArchetype(dmObject _arc)
        {
            dmActor Arc = (dmActor)_arc;

            this.spriteName = Arc.spriteName;
            this.sprite = Arc.sprite;
            this.spriteXVariance = Arc.spriteXVariance;

            this.bBlockTileEntry = Arc.bBlockTileEntry;
            this.bBlockSameArchetype = Arc.bBlockSameArchetype;
            this.strMaxHealth = Arc.strMaxHealth;
            // Max health comes from parsing the archetype's health string, and current health
            // starts full.
            this.maxHealth = dmUtilities.GetIntValue(this.strMaxHealth);
            this.health = this.maxHealth;
            this.bCanTakeDamage = Arc.bCanTakeDamage;

            this.bMoveThruCreatures = Arc.bMoveThruCreatures;
            this.bDontSave = Arc.bDontSave;
            this.iLightRadius = Arc.iLightRadius;
            this.iOldMoneyCopper = Arc.iOldMoneyCopper;
            this.bBlockLOS = Arc.bBlockLOS;
            this.bDontDrawMe = Arc.bDontDrawMe;
            this.bInvisible = Arc.bInvisible;

            this.strIdleAnimation = Arc.strIdleAnimation;
            this.strChatterTable = Arc.strChatterTable;

            this.iVerticalOffsetFromBottomOfSprite = Arc.iVerticalOffsetFromBottomOfSprite;
            this.iHorizontalOffsetFromLeftOfTile = Arc.iHorizontalOffsetFromLeftOfTile;

            this.strSelfDecay = Arc.strSelfDecay;
            this.bCanNeverBeTossed = Arc.bCanNeverBeTossed;

            this.polymorphicSprite_bIsPolymorphic = Arc.polymorphicSprite_bIsPolymorphic;
            this.bDrawUnderFogOfWar = Arc.bDrawUnderFogOfWar;

            this.bSpriteShouldRotate = Arc.bSpriteShouldRotate;
            this.spriteRotateSpeed = Arc.spriteRotateSpeed;

            this.script_runOnAddToWorld = Arc.script_runOnAddToWorld;
            this.script_runOnRemoveFromWorld = Arc.script_runOnRemoveFromWorld;

            // Base initialization runs last, after the actor fields above are set.
            base.InitFromArchetype(_arc);
        }

        public override void WriteToSaveGame(EvlatroWriter_XML writer)
        {
            writer.WriteStartElement("dmActor");
            // Zero values are not written, so loading keeps whatever InitFromArchetype set. A
            // health of 0 would reload as the archetype's maximum.
            writer.WriteIfNonZero("health", this.health);
            writer.WriteIfNonZero("maxHealth", this.maxHealth);
            writer.WriteIfNonZero("baseHealth", this.baseHealth);
            // -1 means no room, and the element is left out; a missing element then leaves the
            // constructor default of -1 when loading.
            if (this.assignedRoom > -1)
                writer.WriteElementString("assignedroom", this.assignedRoom.ToString());

            writer.WriteIfNonZero("money", this.iOldMoneyCopper);

            writer.WriteIfNonZero("decay", this.iSelfDecayTimer);

            if (this.scriptVars.Count > 0)
            {
                // Object variables have no saved body, so they are left out of the count and entries.
                int iSavedVars = scriptVars.Values.Count(v => v.flagType != dmScriptVar.EVarFlags_Type.var_object);
                writer.WriteElementString("numscriptvars", iSavedVars.ToString());
                int i = 0;
                foreach (KeyValuePair<string, dmScriptVar> kpair in scriptVars)
                {
                    if (kpair.Value.flagType == dmScriptVar.EVarFlags_Type.var_object) { continue; }
                    // Each entry is written as key_i followed by its value. The reader below
                    // depends on this count-then-pairs order and reads the key by position, not by
                    // element name.
                    writer.WriteElementString("key_" + i.ToString(), kpair.Key);
                    kpair.Value.WriteToSaveGame(writer);
                    ++i;
                }
            }

            // The actor element closes before the base class writes its own element, and
            // ReadFromSaveGame reads in the same order: actor first, then base.
            writer.WriteEndElement(); // Placed at the very end.

            base.WriteToSaveGame(writer);
        }

        public override void ReadFromSaveGame(XmlReader reader, dmGame theGame)
        {
            if (reader.NodeType == XmlNodeType.Element)
            {
                if (reader.Name == "dmActor")
                {
                    reader.Read();
                    // Unknown element names are not consumed by this switch, so an unexpected
                    // element stops this loop from advancing.
                    while (reader.NodeType != XmlNodeType.EndElement)
                    {
                        switch (reader.Name)
                        {
                            case "health":
                                this.health = reader.ReadElementContentAsInt();
                                break;
                            case "maxHealth":
                                this.maxHealth = reader.ReadElementContentAsInt();
                                break;
                            case "baseHealth":
                                this.baseHealth = reader.ReadElementContentAsInt();
                                break;
                            case "assignedroom":
                                this.assignedRoom = reader.ReadElementContentAsInt();
                                break;
                            case "money":
                                this.iOldMoneyCopper = reader.ReadElementContentAsInt();
                                break;
                            case "decay":
                                this.iSelfDecayTimer = reader.ReadElementContentAsInt();
                                break;


                            case "numscriptvars":
                                int count = reader.ReadElementContentAsInt();
                                for (int i = 0; i < count; ++i)
                                {
                                    string key = reader.ReadElementContentAsString();
                                    dmScriptVar v = new dmScriptVar();
                                    v.ReadFromSaveGame(reader, theGame);
                                    scriptVars[key] = v;
                                }
                                break;
                        }
                    }

                    reader.ReadEndElement();

                    // The old copper money is passed on for subclasses to convert, then cleared
                    // here, so it is not written again on the next save.
                    ConvertOldSaveMoneyToNew(this.iOldMoneyCopper);
                }
            }

            base.ReadFromSaveGame(reader, theGame);
        }

        public virtual void ConvertOldSaveMoneyToNew(int iValue)
        {
            iOldMoneyCopper = 0;
        }

        public override bool EncroachedBy(dmActor encroacher, dmGame theGame)
        {
            return base.EncroachedBy(encroacher, theGame);
        }

        /// <summary>
        /// This will be for creatures and FIRE that hurt them. shields will block it etc
        /// </summary>
        public virtual void Encroach(dmObject target, dmGame theGame)
        {
        }

        public void BeginSmoothMove(Vector2 vStartPosition, Vector2 newDestination, float fTilesPerSecond)
        {
            this.smoothMovement.vDestinationPosition = newDestination;
            this.smoothMovement.fTilesPerSecond = fTilesPerSecond;
            this.smoothMovement.vCurrentPosition = vStartPosition;

            this.smoothMovement.iMoveTicks = 0;
            this.bIsMovingSmoothly = true;
        }

        public void UpdateSmoothMovement(double fDeltaTime)
        {
            // Hidden actors do not step their smooth move, so their drawn position stays where it
            // was until they are shown again.
            if (this.bDontDrawMe) return; // stop from clipping out of level.
            Vector2 vDir = this.smoothMovement.vDestinationPosition - this.smoothMovement.vCurrentPosition;
            this.smoothMovement.iMoveTicks++;

            double fDistance = this.smoothMovement.fTilesPerSecond * fDeltaTime;
            // A zero-length vector normalizes to NaN; that happens when the actor already sits on
            // the destination, and the NaN branch below snaps it there and ends the move.
            vDir.Normalize(); // a direction with a newfound max mag of 1.

            if (float.IsNaN(vDir.X))
            {
                this.bIsMovingSmoothly = false;
                this.Location = (LocValue)this.smoothMovement.vDestinationPosition;
                this.smoothMovement.vCurrentPosition = this.smoothMovement.vDestinationPosition;
                iVerticalOffsetFromBottomOfSprite = -16;
                return;
            }

            this.smoothMovement.vCurrentPosition.X += (float)(vDir.X * fDistance);
            this.smoothMovement.vCurrentPosition.Y += (float)(vDir.Y * fDistance);

            Vector2 vDirRemaining = this.smoothMovement.vDestinationPosition - this.smoothMovement.vCurrentPosition;
            // Once the step carries the actor past the destination, the remaining vector points
            // backward and the dot product is zero or negative; the actor then snaps to the exact
            // destination instead of overshooting.
            if (Vector2.Dot(vDir, vDirRemaining) <= 0)
            {
                this.bIsMovingSmoothly = false;
                this.Location = (LocValue)this.smoothMovement.vDestinationPosition;
                this.smoothMovement.vCurrentPosition = this.smoothMovement.vDestinationPosition;
                // -16 is the resting vertical offset and -18 the offset while moving, so a moving
                // actor is drawn 2 pixels higher.
                iVerticalOffsetFromBottomOfSprite = -16;
                return;
            }

            iVerticalOffsetFromBottomOfSprite = -18;
        }

        public bool DoneSmoothMoving()
        {
            return !this.bIsMovingSmoothly;
        }

        public bool HalfDoneSmoothMoving()
        {
            // True on the first tick, after the fourth tick, or once the move has ended; in
            // between the move counts as not yet half done.
            return (this.smoothMovement.iMoveTicks == 0 || this.smoothMovement.iMoveTicks > 4 || !this.bIsMovingSmoothly);
        }
        public float PercentRemainingInCurrentTileDuringSmoothMove()
        {
            Vector2 vDir = this.smoothMovement.vDestinationPosition - this.smoothMovement.vCurrentPosition;
            vDir.Normalize(); // a direction with a newfound max mag of 1.

            // fSafeX and fSafeY hold the position within the current tile; when moving in the
            // positive direction they are flipped to the distance left to the next tile edge.
            float fSafeX = this.smoothMovement.vCurrentPosition.X - (float)Math.Floor(this.smoothMovement.vCurrentPosition.X);
            float fSafeY = this.smoothMovement.vCurrentPosition.Y - (float)Math.Floor(this.smoothMovement.vCurrentPosition.Y);

            if (vDir.X > 0)
                fSafeX = 1 - fSafeX;

            if (vDir.Y > 0)
                fSafeY = 1 - fSafeY;


            vDir.X = Math.Abs(vDir.X);
            vDir.Y = Math.Abs(vDir.Y);

            // Each axis is weighted by its share of the direction. Moving straight east from x =
            // 2.3 gives 0.7 remaining; a 45 degree move weights both axes by 0.5.
            fSafeX *= (vDir.X / (vDir.X + vDir.Y));
            fSafeY *= (vDir.Y / (vDir.X + vDir.Y));

            float fPercent = fSafeX + fSafeY;
            // MathHelper.Clamp returns a new value, and this line discards it, so the value
            // returned below can fall outside 0..1.
            MathHelper.Clamp(fPercent, 0, 1);
            return fPercent;
        }

        /// <summary>
        /// Given a get dialog session case of GETDLGX, where x is the response index, do the following behaviors.
        /// </summary>
        public virtual void ProcessDialogResponse(int iResponseNum, dmGame theGame, dmActor additionalActor=null)
        {
        }

        /// <summary>
        /// Used to Accept Stuff from hero onr trades
        /// </summary>
        public virtual void UI_ReceiveItemsFrom(dmActor giver, string strArchetype, int iQuantity)
        {
        }

        /// <summary>
        /// Used to finish giving stuff to an item.
        /// </summary>
        public virtual void UI_FinishGivingItemsTo(dmActor taker, string strArchetype, int iQuantity)
        {
        }

        public virtual void PrepareForSpecialMovement(LocValue rushEndLoc, dmActor causeOfMovement)
        {
            this.bInForcedMovement = true;
        }

        public virtual float GetHealthRatio()
        {
            // A maxHealth of zero gives an infinite or NaN ratio, because this float division does
            // not throw.
            return (float)health / (float)maxHealth;
        }

        public virtual void SeenBy(dmCreature viewer, dmGame theGame)
        {
        }

        /// <summary>
        /// Summon menu and Hero Targeting systems take this into account.
        /// </summary>
        /// <returns></returns>
        public virtual bool CanBeTargetedAndDamagedByHero()
        {
            return false;
        }

        public virtual bool CanPathThroughTile(WorldTile tile, ref float fExtraCost)
        {
            // Clipped, wall and sky tiles, and any tile holding an object that blocks entry,
            // cannot be pathed through; fExtraCost is never changed here.
            if (tile.bClipped)
                return false;
            if (tile.IsWall())
                return false;
            if (tile.IsSky())
                return false;

            foreach (dmObject c in tile.ContainedObjects())
                if (c.bBlockTileEntry)
                    return false;

            return true;
        }

        public override void BuildFromEntityDef(dvDefInfo def)
        {
            string strKey = null;
            string strRight = null;

            def.ResetCounter();

            while (def.GetKeyAndValue(ref strKey, ref strRight))
            {
                // Keys are matched in lower case, so definition files are case-insensitive;
                // unknown keys are ignored.
                strKey = strKey.ToLowerInvariant();

                switch (strKey)
                {
                    case "sprite":
                        strRight = strRight.ToLowerInvariant();
                        this.spriteName = strRight;
                        break;
                    case "bblocktileentry":
                        this.bBlockTileEntry = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "bblocksamearchetype":
                        this.bBlockSameArchetype = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "name":
                        this.Name = strRight;
                        break;
                    case "health":
                        this.strMaxHealth = strRight;
                        break;
                    case "cantakedamage":
                        this.bCanTakeDamage = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "bdontsave":
                        this.bDontSave = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "lightradius":
                        this.iLightRadius = dmUtilities.GetIntValue(strRight);
                        break;
                    case "money":
                        this.iOldMoneyCopper = dmUtilities.GetIntValue(strRight);
                        break;
                    case "blocklos":
                        this.bBlockLOS = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "dontdraw":
                        this.bDontDrawMe = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "invisible":
                        this.bInvisible = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "notoss":
                        this.bCanNeverBeTossed = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "idle":
                        this.strIdleAnimation = strRight.ToLowerInvariant();
                        break;
                    case "chattertable":
                        this.strChatterTable = strRight.ToLowerInvariant();
                        break;
                    case "selfdecay":
                        this.strSelfDecay = strRight.ToLowerInvariant();
                        break;
                    case "yoffsetfrombottom":
                        this.iVerticalOffsetFromBottomOfSprite = dmUtilities.GetIntValue(strRight);
                        break;   
                    case "xoffsetfromleft":
                        this.iHorizontalOffsetFromLeftOfTile = dmUtilities.GetIntValue(strRight);
                        break;   
                    case "polymorphicsprite":
                        this.polymorphicSprite_bIsPolymorphic = dmUtilities.ParseBoolean(strRight);
                        break;
                    case "drawinfow":
                        this.bDrawUnderFogOfWar = dmUtilities.ParseBoolean(strRight);
                        break;

                    case "spriterotatespeed":
                        this.spriteRotateSpeed = dmUtilities.GetFloatValue(strRight);
                        // Setting any rotate speed turns rotation on, even a speed of 0.
                        this.bSpriteShouldRotate = true;
                        break;

                    case "script_runonaddtoworld":
                        this.script_runOnAddToWorld = strRight;
                        break;

                    case "script_runonremovefromworld":
                        this.script_runOnRemoveFromWorld = strRight;
                        break;
                }

                def.Advance();
            }
        }

        public void P2L_AddFireCycleEffect()
        {
            // Lets add a flame to this goblin. Sticks through doors :D
            dmEmitter emit = dmUtilities.theGame.SpawnEmitterFromArchetype("emitter_fire_buff_cycle");
            emit.Location = this.Location;
            emit.SetAnchorActor(this, true);
            // A random start delay of 0 to 5 keeps several burning actors from flickering in sync.
            emit.SetStartDelay((float)dmUtilities.RandomDouble() * 5);
        }

        public virtual bool PickupCoins(dmCoins coinGet)
        {
            return false;
        }

        public virtual bool TryPickupItem(dmItem itam, int iQuantityForDisplay = 1)
        {
            return false;
        }

        /// <summary>
        /// No points for guessing what this does.
        /// </summary>
        public override void RemoveMeFromGame(dmGame theGame)
        {

            if (anchoredEffects != null)
            {
                foreach (dmParticleEffect par in anchoredEffects)
                {
                    if (par != null)
                    {
                        par.RemoveMeFromGame(theGame);
                    }
                }
            }

            if (anchoredEmitter != null)
            {
                foreach (dmEmitter x in anchoredEmitter)
                {
                    if (x != null)
                    {
                        x.RemoveMeFromGame(theGame);
                    }
                }
            }

            if (this.polymorphicSprite_bIsPolymorphic)
            {
                // Polymorphic actors ask the level to recheck their archetype after they leave it,
                // if a level exists.
                theGame.theCurrentLevel?.AddPolymorphicActorArcToUpdate(this.ArchetypeName);
            }

            // Removal scripts are skipped while the game is still loading. Otherwise the name must
            // match a public static method on dmActorLoadUnloadScripts that takes this actor; a
            // wrong name makes method null.
            if (!theGame.bGameNotLoadedYet && !string.IsNullOrEmpty(this.script_runOnRemoveFromWorld))
            {
                MethodInfo method = typeof(dmActorLoadUnloadScripts).GetMethod(this.script_runOnRemoveFromWorld);
                method.Invoke(null, new object[] { this });
            }

            // every other actor needs a more defined and custom removal process.
            base.RemoveMeFromGame(theGame);
        }

        public virtual void AlertDoorOpen(dmDoor dmDoor, dmActor pOpener)
        {
        }

        public virtual float DetermineMagicScore()
        {
            return 1.0f;
        }

        /// <summary>
        /// Default to returning zero. overridden in Hero. I think this method is used to determine how drunk / droopy the
        /// hero is at any time.
        /// </summary>
        /// <returns></returns>
        public virtual int GetStatusEffectBonus()
        {
            return 0;
        }

        /// <summary>
        /// Timewarps scripting calls this too. This is once per round!
        /// </summary>
        public virtual void RecalculateStats()
        {
        }

        public virtual void TriggeredBy(dmActor trigger)
        {
        }

        public virtual bool AllowObjectToBeUsed(dmUsableActor dmUsableActor, dmActor user, dmGame theGame)
        {
            return true;
        }

        /// <summary>
        /// For consumption in creatures mainly (handles shields etc when deals damage)
        /// </summary>
        protected virtual int TakeDamage(int incomingDamage, dmActor theAttacker)
        {
            return 0;
        }
        public virtual int TakeDamage(DamageData incomingDamage, dmActor theAttacker)
        {
            return 0;
        }

        ////////////////////////////////////////////////////////////////
        // Called at end of turn on the revovery actor.
        ////////////////////////////////////////////////////////////////
        public virtual void EndOfTurnRecovery()
        {
            if (this.iRevealedDespiteLOSRounds > 0)
            {
                this.iRevealedDespiteLOSRounds--;
            }

            this.bProcessedAmbientUpdateThisGameRound = false;

            if (_scriptVars != null && _scriptVars.Count > 0)
            {
                // The filtered dictionary is built separately because entries cannot be removed
                // from a Dictionary while enumerating it. Variables marked clear-at-end-of-turn
                // are dropped, and each survivor gets its end-of-round update.
                Dictionary<string, dmScriptVar> newVars = new Dictionary<string, dmScriptVar>();// so we dont update clearatendofturein variable

                foreach (KeyValuePair<string, dmScriptVar> var in this.scriptVars)
                {
                    if (var.Value.actionType != dmScriptVar.EVarFlags_Action.action_clearatendofturn)
                    {
                        var.Value.UpdateForEndOfRound();
                        newVars[var.Key] = var.Value;
                    }
                }

                _scriptVars = newVars;
            }
        }

        /// <summary>
        /// Call this to set the juke at a specific direction and stop the boop.
        /// </summary>
        /// <param name="fPix"></param>
        /// <param name="direction"></param>
        public virtual void Juke(float fPix, CompassDirection direction)
        {
            // A juke smaller than the offset still in progress is ignored; an equal or larger one
            // replaces both size and direction and also cancels any boop.
            if (fPix < this.fJukeOffset)
            {
                // if the jukes too small, reject it. this eliminates problems where the juke-center can randomly change /twitch
                return;
            }

            this.bBoopingNotJuking = false;
            this.fJukeOffset = fPix;
            this.dirJuke = direction;

            // CD_MAX is treated as a request for a random direction; the modulo keeps the result
            // in the range of the real directions below CD_MAX.
            if (this.dirJuke == CompassDirection.CD_MAX)
            {
                this.dirJuke = (CompassDirection)(dmUtilities.RandomInt() % (int)CompassDirection.CD_MAX);
            }
        }

        /// <summary>
        /// The offset grows three times as fast until it is large enough, then shrinks back like a normal juke.
        /// </summary>
        /// <param name="direction"></param>
        public virtual void BoopTowards(CompassDirection direction)
        {
            this.bBoopingNotJuking = true;
            this.dirJuke = direction;
            // Same random-direction rule as Juke: CD_MAX picks one of the directions below it.
            if (this.dirJuke == CompassDirection.CD_MAX)
            {
                this.dirJuke = (CompassDirection)(dmUtilities.RandomInt() % (int)CompassDirection.CD_MAX);
            }
        }

        /// <summary>
        /// When actors activated via scripts like (actor_interact_juggle_item)
        /// </summary>
        public virtual void JuggleMe(float fJuggleImpetus)
        {
            JuggleMe(fJuggleImpetus, false);
        }

        /// <summary>
        /// Jugle with directions flip
        /// </summary>
        /// <param name="fJuggleImpetus"></param>
        /// <param name="bFlipDirsDuringJuggle"></param>
        public virtual void JuggleMe(float fJuggleImpetus, bool bFlipDirsDuringJuggle)
        {
            this.juggle_bJuggleEngaged = true;
            this.juggle_fVelocity = fJuggleImpetus; // the initial velocity of the throw up and out.
            this.juggle_bFlipDirs = bFlipDirsDuringJuggle;
        }

        public void JuggleMeIfNotAirborneAlready(float fJuggleImpetus)
        {
            if (this.juggle_bJuggleEngaged)
                return;

            JuggleMe(fJuggleImpetus);
        }

        public virtual void DrawActor(dmGame theGame, wg2DRenderer theRenderer)
        {
            DrawActor(theGame, theRenderer, false);   
        }

        public virtual void DrawActor(dmGame theGame, wg2DRenderer theRenderer, bool bSeeThroughStyle)
        {
            WorldTile tile = theGame.theCurrentLevel.GetTile(this.Location);
            if (tile == null) return;

            // Retired monsters drawn as borders skip every fog and light test and are always drawn
            // when their tile exists.
            if (bDrawOnlyBorder && this is dmRetiredDungeonmansMonster)
            {
                // Retirement-home monsters skip the visibility checks.
            }
            else if (!theGame.dungeonMans.bDebugMode && !this.bDrawUnderFogOfWar)
            {
                // Outside debug mode, an actor is hidden on unexplored or unlit tiles. Out of hero
                // line of sight it shows only as a memory, and walls are exempt from that test.
                if (tile.bExplored == false)
                    return;
                if (!tile.bIsLit)
                    return;
                if (!tile.bHasHeroLOS && !tile.IsWall())
                    if (!tile.bIsLit || !CanDrawInOutOfLOSAsMemory())
                        return;
            }

            Color colorForLight = tile.tintColor;
            if (this.bInvisible)
            {
                // This becomes more rough as you become less intelligent. Invisible things are at least visible to humans, but to no other creature of any sort. IE if it were in memory mode, they
                // would still see it!
                if (this is dmHero)
                    colorForLight = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                else
                    colorForLight = new Color(0.1f, 0.1f, 0.1f, 0.1f);
            }
            else if (bSeeThroughStyle)
            {
                colorForLight = new Color(128, 128, 128, 128);
            }
            else if (this is dmDoor)
            {
                // Doors inside the current targeting range are tinted cyan so they stand out as
                // targets.
                if (theGame.listWorldTilesInTargetRange!=null &&
                    theGame.listWorldTilesInTargetRange.Contains(tile.iTileID))
                    colorForLight = EvlatroColor.Cyan;
            }



            // do this and apply it to whatever the render will call instead
            int iSaveHoriz = iHorizontalOffsetFromLeftOfTile;
            // Both offsets are saved before shake, juke and juggle change them, because those
            // effects are per-frame only and the saved values are written back once the sprite has
            // been drawn.
            int iSaveVert = this.iVerticalOffsetFromBottomOfSprite;
            if (this.fActorShake > 0)
            {
                iHorizontalOffsetFromLeftOfTile += dmUtilities.RollDice("1d5-3");
                iVerticalOffsetFromBottomOfSprite += dmUtilities.RollDice("1d5-3");
            }

            if (this.bBoopingNotJuking || this.fJukeOffset > 0)
            {
                // At 160 pixels per second and a 60 fps frame (delta about 0.0167), one step is
                // about 2.7 pixels, so a 16 pixel juke shrinks to zero in about six frames.
                float fDistToJuke = (float)(160 * theGame.RenderUpdateFrameDeltaTime);
                // regular juking shrinks the offset, booping grows it three times as fast
                this.fJukeOffset -= this.bBoopingNotJuking ? -3 * fDistToJuke : fDistToJuke;
                if (this.fJukeOffset < 0)
                    fJukeOffset = 0;
                else if (this.bBoopingNotJuking && this.fJukeOffset >= 16)
                    this.bBoopingNotJuking = false;
            }

            if (fJukeOffset > 0)
            {
                int iOffsetJuke = (int)fJukeOffset;
                switch (dirJuke)
                {
                    case CompassDirection.CD_N:
                        iVerticalOffsetFromBottomOfSprite -= iOffsetJuke;
                        break;
                    case CompassDirection.CD_NE:
                        iVerticalOffsetFromBottomOfSprite -= iOffsetJuke;
                        iHorizontalOffsetFromLeftOfTile += iOffsetJuke;
                        break;
                    case CompassDirection.CD_E:
                        iHorizontalOffsetFromLeftOfTile += iOffsetJuke;
                        break;
                    case CompassDirection.CD_SE:
                        iVerticalOffsetFromBottomOfSprite += iOffsetJuke;
                        iHorizontalOffsetFromLeftOfTile += iOffsetJuke;
                        break;
                    case CompassDirection.CD_S:
                        iVerticalOffsetFromBottomOfSprite += iOffsetJuke;
                        break;
                    case CompassDirection.CD_SW:
                        iVerticalOffsetFromBottomOfSprite += iOffsetJuke;
                        iHorizontalOffsetFromLeftOfTile -= iOffsetJuke;
                        break;
                    case CompassDirection.CD_W:
                        iHorizontalOffsetFromLeftOfTile -= iOffsetJuke;
                        break;
                    case CompassDirection.CD_NW:
                        iVerticalOffsetFromBottomOfSprite -= iOffsetJuke;
                        iHorizontalOffsetFromLeftOfTile -= iOffsetJuke;
                        break;
                }
            }

            if (this.juggle_bJuggleEngaged)
            {
                // Simple integration code
                this.juggle_fHeight += this.juggle_fVelocity * (float)theGame.RenderUpdateFrameDeltaTime;

                this.juggle_fVelocity -= 10 * (float)theGame.RenderUpdateFrameDeltaTime;

                // Landing resets every juggle flag together, so a later
                // JuggleMeIfNotAirborneAlready call can start a fresh juggle and the camera stops
                // following the height.
                if (this.juggle_fHeight <= 0)
                {
                    // floor hit. stop the juggle.
                    this.juggle_bJuggleEngaged = false;
                    this.juggle_bFlipDirs = false;
                    this.juggle_bUseJuggleHeightForCamera = false;
                    this.juggle_fVelocity = this.juggle_fHeight = 0;
                }
                else
                {
                    // this is the juggle offset at each keyframe.
                    this.iVerticalOffsetFromBottomOfSprite -= (int)(64f * juggle_fHeight);
                }

                // RollDice("1d20") below 5 flips facing on roughly one frame in five while
                // juggling with flipping on, so the flip rate depends on frame rate.
                if (juggle_bFlipDirs && dmUtilities.RollDice("1d20") < 5)
                    bFacingRight = !bFacingRight;
            }

            // fActorDrawScale is an extra fraction on top of natural size: 0 draws at native size,
            // 0.5 draws at 1.5 times.
            sprite.ScreenWidth = (int)(sprite.Width + sprite.Width * fActorDrawScale);
            sprite.ScreenHeight = (int)(sprite.Height + sprite.Height * fActorDrawScale);

            // Update sprite rotation
            if (this.bSpriteShouldRotate)
            {
                // 6.28 is about two pi, so spriteRotateSpeed is in turns per second; facing left
                // turns the other way.
                this.spriteRotationRads += ((float)theGame.RenderUpdateFrameDeltaTime) * this.spriteRotateSpeed * 6.28f * ((this.bFacingRight) ? 1 : -1);
            }

            // The offsets were shifted above only for this draw call; they are restored right
            // after, so shake, juke and juggle never accumulate into the stored layout offsets
            // across frames.
            if (this.bIsMovingSmoothly)
                theRenderer.DrawActor(this, colorForLight, smoothMovement.vCurrentPosition);
            else
                theRenderer.DrawActor(this, colorForLight);

            // Restore must run on every path that reached the offset changes above; an early
            // return added between the shifts and this point would leave the actor drawn
            // permanently displaced.
            iHorizontalOffsetFromLeftOfTile = iSaveHoriz;
            iVerticalOffsetFromBottomOfSprite = iSaveVert;

            // The countdown is drawn only for the last four rounds (timer 1 to 4); zero means no
            // decay is running.
            if (this.iSelfDecayTimer > 0 && this.iSelfDecayTimer < 5)
            {
                Vector2 vPos = this.GetWorldPosition();
                vPos.X += 0.4f;
                vPos.Y += 0.4f;
                vPos = theRenderer.GetScreenSpaceFromWorldLocation(vPos);

                // glowEffectTimer drives a sine pulse with a period of one timer unit; t runs from
                // -1 to 1, and Color.Lerp clamps the negative half to plain red.
                float t = (float)Math.Sin((double)(this.glowEffectTimer * 6.28f));

                Color pulseColor = Color.Lerp(Color.Red, Color.DarkRed, t);
                theRenderer.DrawString("" + iSelfDecayTimer, vPos, pulseColor);
            }
        }

        public virtual bool CanDrawInOutOfLOSAsMemory()
        {
            return true;
        }

        /// <summary>
        /// Returns the lerped position if an creatures. atm this just draws smooth movement. not used for calcs etc.
        /// </summary>
        public virtual Vector2 GetWorldPosition()
        {
            if (this.bIsMovingSmoothly == true)
            {
                return this.smoothMovement.vCurrentPosition;
            }
            else
            {
                return (Vector2)this.Location;
            }
        }

        public virtual bool InDrawRange(int iXCameraPos, int iYCameraPos, int iRange)
        {
            // Square (Chebyshev) range check: inside when both axis distances are at most iRange.
            return (!(Math.Abs(iXCameraPos - Location.X) > iRange || Math.Abs(iYCameraPos - Location.Y) > iRange));
        }

        /// <summary>
        /// Should the monster attack the hero / purchase from the hero?
        /// </summary>
        public virtual bool ShouldReactToKillingHero(dmHero victim)
        {
            return false;
        }

        /// <summary>
        /// This is primarily used by the dialog Gfx1, Gfx2 script command. Most actors have a single sprite,
        /// but certain things like the hero have a mega-sprite that consists of multiple.
        /// </summary>
        public virtual List<dmSprite> SpritesToDrawInDialogBox()
        {
            return new List<dmSprite>() { sprite };
        }

        /// <summary>
        /// Called by PowerSeed code so it can reference a new spawn and auto populate with correct creature-specific powers.
        /// </summary>
        public virtual dmPowerSeed PlantPowerSeed(String powerArc, LocValue plantLocation, int plantDuration, int iDangerTileRadius = 0, bool bPulseEveryRound = false)
        {
            dmGame theGame = dmUtilities.theGame;
            dmSpecialPower specPower = (dmSpecialPower)theGame.GetNewGenerationDataArchetype(powerArc);
            dmPowerSeed seedSpawn = (dmPowerSeed)theGame.SpawnActorFromArchetype("default_powerseed");
            seedSpawn.PlantSeed(theGame, plantLocation, plantLocation, plantDuration, bPulseEveryRound, false, specPower, this);

            // We make a circle where the seed is for both top and bottom surfaces to help guide ai to getting the hell out of the blast.
            if ((iDangerTileRadius > 0) && (theGame.theCurrentLevel is dmDungeonLevel))
            {
                dmDungeonLevel theLevel = (dmDungeonLevel)theGame.theCurrentLevel;

                // Marks a square of side 2r+1 around the seed, not a circle; with r = 1 that is 9
                // tiles. Off-map, clipped and wall tiles are skipped.
                int iLeft = plantLocation.X - iDangerTileRadius;
                int iRight = plantLocation.X + iDangerTileRadius;
                int iTop = plantLocation.Y - iDangerTileRadius;
                int iBottom = plantLocation.Y + iDangerTileRadius;

                for (int x = iLeft; x <= iRight; ++x)
                {
                    for (int y = iTop; y<= iBottom;++y)
                    {
                        WorldTile wt = theLevel.GetTile(x, y);
                        if (wt != null)
                        {
                            if (!wt.bClipped && !wt.IsWall())
                            {
                                // Danger lasts one round longer than the seed, so it covers the
                                // round in which the seed goes off.
                                theGame.SetDangerTile(wt, plantDuration + 1, this);
                            }
                        }
                    }
                }
            }

            return seedSpawn;
        }

        /// <summary>
        /// For Calamity boulder. should return zero damage if it will be spared extra, just to give off more hints.
        /// </summary>
        public virtual bool MarkForCrushing(dmActor crusher)
        {
            return false;
        }

        public virtual void OnMapUnload(wgWorldData exitMap)
        {
        }
    }
}
