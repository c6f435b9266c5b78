/*
 * Loads the renderer's fonts, shaders, render targets, textures, sprites and animations, and sets
 * up the camera and sprite batch at the start of each drawn frame. LoadTextures runs the load: it
 * empties the content manager, rebuilds the texture maps, then parses definition files through the
 * game parser into theGame.entityDefs and turns each def into a sprite or animation entry.
 * GetTextureByName, GetSpriteByName and GetIDFromTexturePath read those maps and fall back to a
 * missing texture or a default sprite, so they only give real results after LoadTextures has
 * filled them. BeginDrawFrame and BeginDrawMainMenu point drawing at jankStretchTestRT and begin
 * spriteBatch, and the menu path is closed by EndDrawMainMenu.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Windows.Forms;
using Steamworks;

namespace DungeonMans
{
    public partial class wg2DRenderer
    {
        /// <summary>
        /// A zero vector asks for a random heading: X and Y each fall in [-1, 1) and Z is 0. The
        /// result is normalized and copied to every star, so all stars share one unit direction.
        /// </summary>
        public void ChangeStarfieldDirection(Vector3 newDir)
        {
            if (newDir == Vector3.Zero)
            {
                vStarfieldDirection = new Vector3(-1f + 2f * (float)dmUtilities.RandomDouble(), -1f + 2f * (float)dmUtilities.RandomDouble(), 0f);
            }
            else
            {
                this.vStarfieldDirection = newDir;
            }
            this.vStarfieldDirection.Normalize();
            for (int i = 0; i < this.starfield.Length; i++)
            {
                this.starfield[i].vDirection = this.vStarfieldDirection;
            }
        }
        /// <summary>
        /// Resolves a texture in up to three steps and returns a TextureInfo whose Name is the
        /// lowercased path, with Texture left null when every step fails. LoadSingleTexture treats
        /// that null as "not found". The steps are the content pipeline asset, then a compiled mod
        /// .xnb, then a raw PNG under Content/.
        /// </summary>
        private wg2DRenderer.TextureInfo CreateTextureInfo(string path)
        {
            wg2DRenderer.TextureInfo result = default(wg2DRenderer.TextureInfo);
            string text = path;
            result.Name = text.ToLowerInvariant();
            string source = "";
            try
            {
                // Content.Load throws when the asset is absent, and the catch block below is the
                // fallback path.
                result.Texture = this.theGame.Content.Load<Texture2D>(text);
            }
            catch
            {
                source = path;
                // For "textures/foo", source becomes "foo", and the mod file checked is
                // "<base>modcontent/compiled/content/foo.xnb".
                source = source.Replace("textures/", "");
                string path2 = dmUtilities.GetBaseDirectory() + "modcontent/compiled/content/" + source + ".xnb";
                if (!File.Exists(path2))
                {
                    // The PNG is looked up with the full path, so "textures/foo" becomes
                    // "Content/textures/foo.png".
                    path2 = "Content/" + path + ".png";
                    if (!File.Exists(path2))
                    {
                        return result;
                    }
                    FileStream fileStream = File.Open(path2, FileMode.Open);
                    result.Texture = Texture2D.FromStream(this.graphics.GraphicsDevice, fileStream);
                    fileStream.Close();
                }
                else
                {
                    // Copies the mod .xnb into Content/Textures with overwrite on, so the content
                    // manager can load it under the normal "textures/<name>" asset name. A later
                    // reload replaces the copy.
                    File.Copy(path2, "Content/Textures/" + source + ".xnb", true);
                    result.Texture = this.theGame.Content.Load<Texture2D>("textures/" + source);
                }
            }
            return result;
        }
        /// <summary>
        /// Fully rebuilds renderer content. Anything loaded through theGame.Content before this
        /// call is unloaded, and the texture and sprite maps are replaced with new empty ones. The
        /// sprite and animation definitions are parsed after the textures, because sprite defs
        /// resolve texture names to IDs.
        /// </summary>
        public void LoadTextures()
        {
            // Unload disposes every asset the content manager handed out earlier, so all fields
            // that held those assets are reloaded below.
            this.theGame.Content.Unload();
            this.texturesByID = new Dictionary<int, wg2DRenderer.TextureInfo>();
            this.textureIDsByName = new Dictionary<string, int>();
            this.spriteDictionary = new Dictionary<string, dmSprite>();

            this.fontNyala18 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\nyala18"));
            // Uses the same nyala18 asset as fontNyala18. The content manager caches by asset
            // name, so both wrappers get the same SpriteFont.
            this.fontCourier = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\nyala18"));
            this.fontNyala24 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\nyala24"));
            this.fontNyala30 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\nyala30"));
            this.fontNyala48 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\nyala48"));
            this.fontVerdana18 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\verdana18"));
            this.fontXarNormal30 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\xar30_normal"));
            this.fontXarHighlight30 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\xar30_hi"));
            this.fontXarGray30 = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\xar30_gray"));
            this.fontStatsNumbers = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\stats_numbers"));
            this.fontStatsText = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\stats_text"));
            this.fontStatsTextOutline = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\stats_text_outline"));
            this.fontDamage = new EvlatroSpriteFont(this.theGame.Content.Load<SpriteFont>("SpriteFont\\damagefont"));
            this.SetActiveFont(this.fontNyala18);
            this.fowScribbleShader = this.theGame.Content.Load<Effect>("FX\\fow_scribble");
            this.vitalsShader = this.theGame.Content.Load<Effect>("FX\\healthbar");
            this.swampSubmergeShader = this.theGame.Content.Load<Effect>("FX\\swamp_gradient");
            // These three fields load the same asset name, so the content manager returns one
            // cached Effect for all of them. A parameter set through one field is seen through the
            // others.
            this.edgeShader_Enemy = this.theGame.Content.Load<Effect>("FX\\edge_detection");
            this.edgeShader_Ally = this.theGame.Content.Load<Effect>("FX\\edge_detection");
            this.borderglowEffect = this.theGame.Content.Load<Effect>("FX\\edge_detection");
            this.echoMonsterGlowEffect = this.theGame.Content.Load<Effect>("FX\\glowy_echo_monster");
            this.itemEchoEffect = this.theGame.Content.Load<Effect>("FX\\item_echo");
            this.chickenizeColorEffect = this.theGame.Content.Load<Effect>("FX\\chicken_coloration");
            // A 1x1 texture holding a single fully transparent pixel.
            this.alphaCarvingTexture = new Texture2D(this.graphics.GraphicsDevice, 1, 1);
            this.alphaCarvingTexture.SetData<Color>(new Color[]
            {
                new Color(0, 0, 0, 0)
            });
            this.hackyItemShaderTexture = new Texture2D(this.graphics.GraphicsDevice, 64, 64);
            this.spriteBatch = new SpriteBatch(this.graphics.GraphicsDevice);
            this.CreateRenderTargets();
            // The first run, with no texmap.dat, scans directories and writes texmap.dat. Later
            // runs read the saved list and only scan Content/Textures for files missing from it.
            if (!File.Exists(dmUtilities.GetBaseDirectory() + "texmap.dat"))
            {
                this.iNumberOfTextures = this.LoadTexturesFromDirectory(0);
            }
            else
            {
                this.iNumberOfTextures = this.LoadTexturesFromDataFile();
            }
            // These lookups need textureIDsByName, which the branch above has just filled.
            this.m_DebugTexture = this.GetTextureByName("textures/debug");
            this.m_blueDebugBox = this.GetTextureByName("textures/blue_debug_box");
            this.dialogUI_ItemDisplayBox = this.GetTextureByName("textures/item_frame");
            this.gameUI_hotbar = this.GetTextureByName("textures/temp_hotbar");
            this.gameUI_vitals = this.GetTextureByName("textures/temp_vitals");
            this.ui_spritesheet = this.GetTextureByName("textures/ui_parts");
            this.baseEnvironmentTexture = this.GetTextureByName("textures/cymero_crypt_environment");
            // On a miss GetTextureByName returns missingTexture. That field is only assigned a few
            // lines below, so misses before then give its earlier value.
            this.iconTexture = this.GetTextureByName("textures/power_icons").Texture;
            this.miniHealthBarTexture = this.GetTextureByName("textures/cymero_paper_doll").Texture;
            this.missingTexture = this.GetTextureByName("textures/missing_texture");
            chickenMaskTexture = GetTextureByName("textures/monsters_pet_birds_mask").Texture;
            // Counts sprite defs processed. BuildSpriteFromLoadedEntityDefs increments it by ref,
            // and it is not read afterwards here.
            int num = 0;
            // Every file in SpriteData is parsed. HeroData and heroskins are filtered to paths
            // that contain ".hero" anywhere.
            string[] files = Directory.GetFiles("Content/SpriteData/");
            for (int i = 0; i < files.Length; i++)
            {
                string fileName = files[i];
                this.theGame.parser.ReadAFile(fileName, ref this.theGame.entityDefs);
            }
            string[] files2 = Directory.GetFiles("Content/HeroData/");
            for (int j = 0; j < files2.Length; j++)
            {
                string fileName2 = files2[j];
                if (fileName2.Contains(".hero"))
                {
                    this.theGame.parser.ReadAFile(fileName2, ref this.theGame.entityDefs);
                }
            }
            string[] files3 = Directory.GetFiles(dmUtilities.GetBaseDirectory() + "modcontent/heroskins/");
            for (int k = 0; k < files3.Length; k++)
            {
                string fileName3 = files3[k];
                if (fileName3.Contains(".hero"))
                {
                    this.theGame.parser.ReadAFile(fileName3, ref this.theGame.entityDefs);
                }
            }
            // entityDefs now holds the defs from all three folders, and each one becomes a sprite.
            this.BuildSpriteFromLoadedEntityDefs(ref num);
            // Cleared so the animation parse below starts empty. Without this, sprite defs would
            // also be built as animations.
            this.theGame.entityDefs.Clear();
            string[] files4 = Directory.GetFiles("Content/AnimData/");
            for (int l = 0; l < files4.Length; l++)
            {
                string fileName4 = files4[l];
                this.theGame.parser.ReadAFile(fileName4, ref this.theGame.entityDefs);
            }
            this.BuildAnimsFromLoadedEntityDefs();
            // Cleared again so the shared entityDefs dictionary does not carry animation defs into
            // later parses.
            this.theGame.entityDefs.Clear();
            // Now that we've loaded the ui parts, grab the mouse sprite.
            this.theGame.theInput.mouseSprite = GetSpriteByName("ui_mouse");
            // A 64x64 fog-of-war texture. The four color arrays below each hold one entry per
            // texel, 4096 in all.
            fowSmallTexture = new Texture2D(graphics.GraphicsDevice, 64, 64, false, SurfaceFormat.Color);
            int fow256ArraySize = fowSmallTexture.Width * fowSmallTexture.Height;
            fowColorArray = new Color[fow256ArraySize];
            fowSmoothDestColorArray = new Color[fow256ArraySize];
            fowSmoothOriginColorArray = new Color[fow256ArraySize];
            fowMix = new Color[fow256ArraySize];
            // Each fog texel covers 64 screen pixels, so the rectangle spans 4096x4096 pixels.
            fowSmallRect = new Rectangle(0, 0, 64 * fowSmallTexture.Width, 64 * fowSmallTexture.Height);
            this.CreateQuadBeamParameters();
            texQuadExplosionRay = GetTextureByName("textures/vfx_beem").Texture;
            texQuadBeam = GetTextureByName("textures/quad_beam").Texture;
            texExplosionCore = GetTextureByName("textures/vfx_explosion_core").Texture;
            // VPS_Effect is loaded after the content manager was emptied above, so it belongs to
            // this load.
            VPS_Effect = theGame.Content.Load<Effect>("FX\\vertexparticle");

            // These lookups need spriteDictionary filled. An unknown name gets the fallback sprite
            // and a console warning.
            sprite_swampRipple = GetSpriteByName("swamp_ripple_sprite");
            sprite_backButton = GetSpriteByName("ui_back_button");
            sprite_characterSheet = GetSpriteByName("ui_character_sheet");
            sprite_skills_and_masteries_pullout = GetSpriteByName("ui_skills_masteries_tab_pullout");
            sprite_open_menu_button = GetSpriteByName("ui_menu_pullout");
            sprite_dangerTile = GetSpriteByName("sprite_danger_tile");
            sprite_armorer = GetSpriteByName("npc_academy_armorer");
            sprite_switchHotbars = GetSpriteByName("ui_hotbar_select");
            sprite_verve_icon = GetSpriteByName("sprite_verve_icon");
        }
        /// <summary>
        /// Builds an orthographic projection from the window's pixel size at call time, with the
        /// origin at the top-left and Y growing downward. The -0.5 translation is multiplied before
        /// the projection, so vertex positions are shifted half a pixel before projecting.
        /// </summary>
        public void CreateQuadBeamParameters()
        {
            Microsoft.Xna.Framework.Matrix p = Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0, fWindowXSize, fWindowYSize, 0, 0f, 1f);
            Microsoft.Xna.Framework.Matrix halfPixelOffset = Microsoft.Xna.Framework.Matrix.CreateTranslation(-0.5f, -0.5f, 0f);

            quadLaserEffect = new Microsoft.Xna.Framework.Graphics.BasicEffect(graphics.GraphicsDevice);
            quadLaserEffect.VertexColorEnabled = true;
            quadLaserEffect.World = Microsoft.Xna.Framework.Matrix.Identity;
            quadLaserEffect.View = Microsoft.Xna.Framework.Matrix.Identity;
            quadLaserEffect.Projection = halfPixelOffset * p;
            // Vertex colors and texturing are both on, so beam vertices must carry both color and
            // texture coordinates.
            quadLaserEffect.TextureEnabled = true;
        }
        /// <summary>
        /// Runs at the start of BeginDrawFrame. When the main render target is missing or disposed,
        /// it calls the game's client-size-changed handler with null sender and args.
        /// </summary>
        public void CheckDisposedTextures()
        {
            if (this.jankStretchTestRT == null || this.jankStretchTestRT.IsDisposed)
            {
                this.theGame.Window_ClientSizeChanged(null, null);
            }
        }
        /// <summary>
        /// All four targets take the current window size, with the float sizes truncated to int. A
        /// 1280.7-wide window gives 1280-pixel targets.
        /// </summary>
        public void CreateRenderTargets()
        {
            this.unexploredOverworldRT = new RenderTarget2D(this.graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            this.overworldGroundRT = new RenderTarget2D(this.graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            this.fowCutoutRT = new RenderTarget2D(this.graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
            this.jankStretchTestRT = new RenderTarget2D(this.graphics.GraphicsDevice, (int)fWindowXSize, (int)fWindowYSize);
        }
        /// <summary>
        /// Assigns IDs from 0 to every file in Content/Textures, followed by every file in the mod
        /// compiled content folder. It then saves the comma-separated name list to texmap.dat and
        /// returns the count. A texture that fails to load still takes an ID, with a null Texture.
        /// </summary>
        private int LoadTexturesFromDirectory(int iStartIndex)
        {
            List<string> list = new List<string>(Directory.GetFiles("Content/Textures/"));
            List<string> list2 = new List<string>(Directory.GetFiles(dmUtilities.GetBaseDirectory() + "modcontent/compiled/content/"));
            // Base files come first, so mod files get higher IDs. A mod file with the same name as
            // a base file overwrites textureIDsByName to point at the mod's ID, while both IDs
            // stay in texturesByID.
            string[] array = new string[list.Count + list2.Count];
            int num = 0;
            for (int i = 0; i < list.Count; i++)
            {
                array[num++] = list[i];
            }
            for (int i = 0; i < list2.Count; i++)
            {
                array[num++] = list2[i];
            }

            int iTexNum = 0;
            string text = "";
            // iStartIndex skips entries of the merged array, but IDs still start at 0.
            for (int i = iStartIndex; i < array.Length; i++)
            {
                string texturePath = array[i];
                texturePath = texturePath.ToLowerInvariant();
                int iNameStart = 0;
                if (texturePath.Contains("modcontent"))
                {
                    // Trace for a mod file: "<base>modcontent/compiled/content/foo.xnb" is cut at
                    // "/content" to "/content/foo.xnb", which becomes "textures/foo.xnb" after the
                    // replace.
                    iNameStart = texturePath.IndexOf("/content");
                    texturePath = texturePath.Substring(iNameStart).Replace("/content", "textures");
                }
                // For a base file, "content/textures/bar.xnb" is cut to "textures/bar.xnb".
                iNameStart = texturePath.IndexOf("textures");
                string textureName = texturePath.Substring(iNameStart);
                // Removes the last four characters, which assumes a dot plus a three-letter
                // extension: "textures/bar.xnb" becomes "textures/bar".
                textureName = textureName.Remove(textureName.Length - 4);
                this.texturesByID[iTexNum] = this.CreateTextureInfo(textureName);
                textureName = textureName.ToLowerInvariant();
                this.textureIDsByName[textureName] = iTexNum;
                // Only the last entry gets no trailing comma. LoadTexturesFromDataFile skips empty
                // entries, so either form reads back the same.
                if (i + 1 < array.Length)
                {
                    text = text + textureName + ",";
                }
                else
                {
                    text += textureName;
                }
                iTexNum++;
            }
            string path = dmUtilities.GetBaseDirectory() + "texmap.dat";
            // defCompiler encodes the list into the file, and LoadTexturesFromDataFile reads it
            // back with GetDecodedStringFromFile.
            this.theGame.defCompiler.currentStringToEncode = text;
            this.theGame.defCompiler.WriteEncodedString(path);
            return iTexNum;
        }
        /// <summary>
        /// Loads the textures named in texmap.dat. IDs are consecutive over successful loads only,
        /// so a failed entry does not use up an ID. It then adds any Content/Textures file not in
        /// the list and rewrites texmap.dat with just the names that loaded.
        /// </summary>
        private int LoadTexturesFromDataFile()
        {
            string path = dmUtilities.GetBaseDirectory() + "texmap.dat";
            string text = this.theGame.defCompiler.GetDecodedStringFromFile(path);
            List<string> list = new List<string>(text.Split(new char[]
            {
                ','
            }));
            text = "";
            int num = 0;
            // Saved names carry no extension, so LoadSingleTexture is told not to strip one.
            for (int i = 0; i < list.Count; i++)
            {
                if (!(list[i] == ""))
                {
                    string textureName = this.LoadSingleTexture(list[i], num, false);
                    if (!(textureName == "notexture"))
                    {
                        num++;
                        text = text + textureName + ",";
                    }
                }
            }
            // Each Remove call drops one empty entry, and the loop repeats until none are left.
            // This keeps the count below to real names only.
            while (list.Remove(""))
            {
            }
            string[] files = Directory.GetFiles("Content/Textures/");
            // The count includes mod names from the saved list, so the scan only runs when
            // Content/Textures holds more files than the whole list.
            if (files.Length > list.Count)
            {
                string[] array = files;
                for (int j = 0; j < array.Length; j++)
                {
                    string fileName = array[j];
                    // The file name is cut at the first '.', so "Content/Textures/bar.xnb" becomes
                    // "content/textures/bar", and then "textures/bar" below, which matches the
                    // form of the saved names.
                    string[] nameParts = fileName.ToLowerInvariant().Split(new char[]
                    {
                        '.'
                    });
                    int iNameStart = nameParts[0].IndexOf("textures");
                    nameParts[0] = nameParts[0].Substring(iNameStart);
                    if (!list.Contains(nameParts[0]))
                    {
                        // The full file name is passed with bEndsWithFileType set, so
                        // LoadSingleTexture strips the four-character extension itself.
                        string textureName = this.LoadSingleTexture(fileName, num, true);
                        if (!(textureName == "notexture"))
                        {
                            num++;
                            text = text + textureName + ",";
                        }
                    }
                }
            }
            this.theGame.defCompiler.currentStringToEncode = text;
            this.theGame.defCompiler.WriteEncodedString(path);
            return num;
        }
        /// <summary>
        /// Registers one texture under iTexNum and returns its lowercase name, or returns
        /// "notexture" and registers nothing when CreateTextureInfo gives no Texture. The name must
        /// contain "textures": otherwise IndexOf returns -1 and Substring throws.
        /// </summary>
        private string LoadSingleTexture(string fileName, int iTexNum, bool bEndsWithFileType)
        {
            string text = fileName.ToLowerInvariant();
            int num = text.IndexOf("textures");
            string textureName = text.Substring(num);
            if (bEndsWithFileType)
            {
                textureName = textureName.Remove(textureName.Length - 4);
            }
            wg2DRenderer.TextureInfo textureInfo = this.CreateTextureInfo(textureName);
            if (textureInfo.Texture == null)
            {
                return "notexture";
            }
            this.texturesByID[iTexNum] = textureInfo;
            this.textureIDsByName[textureName] = iTexNum;
            return textureName;
        }
        /// <summary>
        /// The lookup is case-sensitive, and sprite names are stored as written in the defs. A
        /// null, empty or unknown name logs a warning and returns the "academy_item_alchemy"
        /// sprite. If that sprite is also missing, the indexer throws KeyNotFoundException.
        /// </summary>
        public dmSprite GetSpriteByName(string spriteName)
        {
            dmSprite result;
            if (!string.IsNullOrEmpty(spriteName) && this.spriteDictionary.TryGetValue(spriteName, out result))
            {
                return result;
            }
            this.theGame.ConsoleWarning("String " + spriteName + " has no sprite ID and will be the pink bathrobe.");
            return this.spriteDictionary["academy_item_alchemy"];
        }
        public wg2DRenderer.TextureInfo GetTextureByName(string textureName)
        {
            // Names are lowercased before lookup, so "Textures/Debug" finds "textures/debug". A
            // null name throws on ToLowerInvariant.
            string text = textureName.ToLowerInvariant();
            int index;
            if (this.textureIDsByName.TryGetValue(text, out index))
            {
                return this.texturesByID[index];
            }
            return this.missingTexture;
        }
        public int GetIDFromTexturePath(string path)
        {
            path.ToLowerInvariant();
            int result;
            // The lookup uses path exactly as passed. Keys in textureIDsByName are lowercase, and
            // the caller in this file lowercases first.
            if (this.textureIDsByName.TryGetValue(path, out result))
            {
                return result;
            }
            // Unknown paths resolve to the missing texture's ID, or to -1 when
            // "textures/missing_texture" is not in the index either.
            if (path == "textures/missing_texture")
            {
                return -1;
            }
            // Recurses at most once, because the nested call with "textures/missing_texture"
            // either finds it or returns -1.
            return this.GetIDFromTexturePath("textures/missing_texture");
        }
        /// <summary>
        /// Turns each parsed def into a dmSprite keyed by the def's entity name. Defaults are
        /// 64x64, draw sort 0 and a white effect color. Keys are lowercased, but values keep their
        /// case except for texturename. Keys not handled below are skipped.
        /// </summary>
        public void BuildSpriteFromLoadedEntityDefs(ref int iSpriteNum)
        {
            string text = null;
            string value = null;
            foreach (dvDefInfo current in this.theGame.entityDefs.Values)
            {
                current.ResetCounter();
                dmSprite value2 = default(dmSprite);
                value2.drawSort = 0f;
                value2.Width = 64;
                value2.Height = 64;
                value2.Name = current.entityName;
                value2.magicEffectDrawColor = Color.White;
                TerrainType terrainType = TerrainType.TT_MAX;
                // GetKeyAndValue reads the pair at the def's cursor, and each branch below must
                // call Advance. Without it the loop would read the same pair forever.
                while (current.GetKeyAndValue(ref text, ref value))
                {
                    text = text.ToLowerInvariant();
                    // Any key containing "layersprite" is read as "index,spriteName,colorName".
                    // Trace for "2,hat,Red" on empty lists: three null/White slots are added, slot
                    // 2 becomes "hat", and the color becomes (255,0,0), opaque since alpha is
                    // dropped.
                    if (text.Contains("layersprite"))
                    {
                        if (value2.layerSprites == null)
                        {
                            value2.layerSprites = new List<string>();
                            value2.layerColors = new List<Color>();
                        }
                        string[] array = value.Split(new char[] { ',' });
                        int intValue = dmUtilities.GetIntValue(array[0]);
                        while (value2.layerSprites.Count < intValue + 1)
                        {
                            value2.layerSprites.Add(null);
                            value2.layerColors.Add(Color.White);
                        }
                        value2.layerSprites[intValue] = array[1];
                        // FromName uses System.Drawing's known color names. An unknown name gives
                        // zero RGB, which is stored here as black.
                        System.Drawing.Color color = System.Drawing.Color.FromName(array[2]);
                        value2.layerColors[intValue] = new Color(color.R, color.G, color.B);
                        current.Advance();
                    }
                    else
                    {
                        switch (text)
                        {
                            case "texturename":
                                // Trace for "Monsters\\Bat": it becomes "monsters/bat". That key
                                // is not in the map, so the name becomes "textures/monsters/bat"
                                // and its ID is looked up.
                                value = value.ToLowerInvariant();
                                value = value.Replace('\\', '/');
                                value2.TextureName = value;
                                value2.iTextureID = this.GetIDFromTexturePath(value);
                                if (this.textureIDsByName.ContainsKey(value))
                                {
                                    break;
                                }
                                value2.TextureName = "textures/" + value;
                                value2.iTextureID = this.GetIDFromTexturePath("textures/" + value);
                                // GetIDFromTexturePath substitutes the missing texture's ID for an
                                // unknown path, so this only throws when
                                // "textures/missing_texture" itself is not loaded. An unknown
                                // texture otherwise quietly maps to the missing texture.
                                if (value2.iTextureID != -1)
                                {
                                    break;
                                }
                                throw new Exception("Can't find a texture file named '" + value + "'.");
                            case "xloc":
                                // int.Parse throws FormatException on non-numeric values, which
                                // aborts the whole sprite build.
                                value2.xLoc = int.Parse(value);
                                break;
                            case "yloc":
                                value2.yLoc = int.Parse(value);
                                break;
                            case "width":
                                value2.Width = int.Parse(value);
                                break;
                            case "height":
                                value2.Height = int.Parse(value);
                                break;
                            case "xvariance":
                                value2.iXVariance = int.Parse(value);
                                break;
                            case "drawlayer":
                                value2.drawSort = dmUtilities.GetFloatValue(value);
                                break;
                            case "overworldterrain":
                                // The value is uppercased to match the enum member names, and
                                // Enum.Parse throws on an unknown name.
                                terrainType = (TerrainType)Enum.Parse(typeof(TerrainType), value.ToUpperInvariant());
                                break;
                        }
                        current.Advance();
                    }
                }
                // Screen size starts equal to the sheet size given by width and height.
                value2.ScreenHeight = value2.Height;
                value2.ScreenWidth = value2.Width;
                // A later def with the same name replaces the earlier sprite.
                this.spriteDictionary[value2.Name] = value2;
                if (terrainType != TerrainType.TT_MAX)
                {
                    // Records this sprite's texture ID as the overworld texture for that terrain,
                    // and a later def for the same terrain wins. TT_MAX is the "no terrain given"
                    // marker.
                    this.overworldTerrainTextureIDs[(int)terrainType] = value2.iTextureID;
                }
                terrainType = TerrainType.TT_MAX;
                iSpriteNum++;
            }
        }
        /// <summary>
        /// Unlike GetSpriteByName, an unknown name throws instead of falling back. animDictionary
        /// is null until BuildAnimsFromLoadedEntityDefs has run.
        /// </summary>
        public dmAnimation GetAnimByName(string animName)
        {
            dmAnimation result;
            if (this.animDictionary.TryGetValue(animName, out result))
            {
                return result;
            }
            throw new Exception("There was no anim by the name of " + animName);
        }
        /// <summary>
        /// Builds one dmAnimation per def, sorts its frames by start time and stores it by name.
        /// The dictionary is created on first use and is not reset by LoadTextures, so a reload
        /// overwrites entries by name and keeps the others.
        /// </summary>
        public void BuildAnimsFromLoadedEntityDefs()
        {
            foreach (dvDefInfo current in this.theGame.entityDefs.Values)
            {
                string text = null;
                string value = null;
                current.ResetCounter();
                dmAnimation dmAnimation = new dmAnimation();
                dmAnimation.frameList = new List<dmAnimationFrame>();
                dmAnimation.Name = current.entityName;
                while (current.GetKeyAndValue(ref text, ref value))
                {
                    text = text.ToLowerInvariant();
                    // Keys such as "frame0" or "frame12" add a frame, and the number in the key
                    // does not set the order, since the frames are sorted by time afterwards.
                    if (text.Length >= 5 && text.Substring(0, 5) == "frame")
                    {
                        dmAnimationFrame item = default(dmAnimationFrame);
                        // The value must be "x y time" or "x,y,time" with one separator each. "1,
                        // 2, 0.5" splits into empty entries, and int.Parse then rejects array[1].
                        string[] array = value.Split(new char[]
                        {
                            ' ',
                            ','
                        });
                        item.xLoc = int.Parse(array[0]);
                        item.yLoc = int.Parse(array[1]);
                        item.fTimeToPlay = dmUtilities.GetFloatValue(array[2]);
                        dmAnimation.frameList.Add(item);
                    }
                    switch (text)
                    {
                        case "name":
                            // A "name" key overrides the def's entity name and is lowercased,
                            // while the default entity name is used as given.
                            dmAnimation.Name = value.ToLowerInvariant();
                            break;
                        case "loop":
                            dmAnimation.bLoop = true;
                            // The loop and end keys both set the end time in seconds, and they
                            // differ only in whether playback wraps around.
                            dmAnimation.fEndTime = dmUtilities.GetFloatValue(value.ToLowerInvariant());
                            break;
                        case "end":
                            dmAnimation.bLoop = false;
                            dmAnimation.fEndTime = dmUtilities.GetFloatValue(value.ToLowerInvariant());
                            break;
                        case "randomoffset":
                            dmAnimation.bRandomizeFirstFrameTime = dmUtilities.ParseBoolean(value);
                            break;
                        case "startrandom":
                            dmAnimation.bStartRandom = dmUtilities.ParseBoolean(value);
                            break;
                    }
                    current.Advance();
                }
                // UpdateAnimatedSprite steps through frames by index, so they must be ordered by
                // start time.
                dmAnimation.frameList.Sort(new Comparison<dmAnimationFrame>(this.AnimFrameSorter));
                if (this.animDictionary == null)
                {
                    this.animDictionary = new Dictionary<string, dmAnimation>();
                }
                this.animDictionary[dmAnimation.Name] = dmAnimation;
            }
        }
        /// <summary>
        /// Never returns 0: frames with equal start times end up in no defined order.
        /// </summary>
        public int AnimFrameSorter(dmAnimationFrame x, dmAnimationFrame y)
        {
            return (x.fTimeToPlay < y.fTimeToPlay) ? -1 : 1;
        }
        /// <summary>
        /// Advances an actor's current animation by frameDeltaTime and returns the current frame's
        /// xLoc/yLoc. bAnimOver is true when there is no animation or a non-looping one has just
        /// ended. An animation must have at least one frame, since frame 0 is indexed.
        /// </summary>
        public Vector2 UpdateAnimatedSprite(double frameDeltaTime, dmUpdateActor actor, out bool bAnimOver)
        {
            if (actor.sprite.currentAnim == null)
            {
                bAnimOver = true;
                return new Vector2(actor.sprite.xAnimLoc, actor.sprite.yAnimLoc);
            }
            actor.sprite.fAnimTime += (float)frameDeltaTime;
            // At most one frame step per call. Frames start at 0, 0.1 and 0.2, and time goes from
            // 0.05 to 0.25: frame goes 0 to 1 now and to 2 on the next call.
            if (actor.sprite.currentAnim.frameList != null && actor.sprite.currentAnim.frameList.Count > actor.sprite.iAnimFrame + 1)
            {
                float fTimeToPlay = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame + 1].fTimeToPlay;
                if (actor.sprite.fAnimTime > fTimeToPlay)
                {
                    actor.sprite.iAnimFrame++;
                }
            }
            if (actor.sprite.fAnimTime > actor.sprite.currentAnim.fEndTime)
            {
                if (actor.sprite.currentAnim.bLoop)
                {
                    // Wraps the leftover time past the end, so with an end of 1.0 a time of 1.03
                    // becomes 0.03 on frame 0.
                    actor.sprite.fAnimTime -= actor.sprite.currentAnim.fEndTime;
                    actor.sprite.iAnimFrame = 0;
                    if (actor.sprite.currentAnim.bRandomizeFirstFrameTime && actor.sprite.currentAnim.frameList.Count > 1)
                    {
                        // Replaces the wrapped time with a random value in [0, half of frame 1's
                        // start). Looping copies then fall out of step with each other.
                        actor.sprite.fAnimTime = actor.sprite.currentAnim.frameList[1].fTimeToPlay * (float)dmUtilities.RandomDouble() * 0.5f;
                    }
                }
                else
                {
                    // Holds the last reached frame's location, so the returned position stays on
                    // it after the animation is cleared.
                    actor.sprite.xAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].xLoc;
                    actor.sprite.yAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].yLoc;
                    actor.sprite.currentAnim = null;
                    bAnimOver = true;
                    return new Vector2(actor.sprite.xAnimLoc, actor.sprite.yAnimLoc);
                }
            }
            if (actor.sprite.currentAnim != null)
            {
                actor.sprite.xAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].xLoc;
                actor.sprite.yAnimLoc = actor.sprite.currentAnim.frameList[actor.sprite.iAnimFrame].yLoc;
            }
            bAnimOver = false;
            return new Vector2(actor.sprite.xAnimLoc, actor.sprite.yAnimLoc);
        }
        /// <summary>
        /// Draws each message in white on a black screen, from (20,20) and 18 pixels apart. A null
        /// array returns before anything is cleared or drawn. It draws to whatever render target is
        /// currently set.
        /// </summary>
        public void UpdateScreenDuringFrameChokingGeneration(string[] messages)
        {
            if (messages == null)
            {
                return;
            }
            this.graphics.GraphicsDevice.Clear(Color.Black);
            this.spriteBatch.Begin();
            Vector2 position = new Vector2(20f, 20f);
            for (int i = 0; i < messages.Length; i++)
            {
                string text = messages[i];
                this.DrawString(text, position, Color.White);
                position.Y += 18f;
            }
            this.spriteBatch.End();
        }
        public void BeginDrawFrame(int iFirstXTile, int iFirstYTile, float fSize, double fShakeX, double fShakeY)
        {
            // Uses a background color modifier of 0.
            this.BeginDrawFrame(iFirstXTile, iFirstYTile, fSize, fShakeX, fShakeY, 0);
        }
        public void TelebamfCameraToPoint(LocValue moveHere)
        {
            // Camera position is kept in tile units. GetCameraPositionPixels scales it by 64
            // pixels per tile.
            fCameraXPosition = (float)moveHere.X;
            fCameraYPosition = (float)moveHere.Y;
        }
        public Vector2 GetCameraPositionPixels()
        {
            // Camera (3,5) gives (192,320) pixels.
            return new Vector2(fCameraXPosition * 64f, fCameraYPosition * 64f);
        }
        /// <summary>
        /// Prepares one frame: checks the render target, updates and clamps the camera, clears the
        /// back buffer and jankStretchTestRT, and begins a back-to-front alpha-blended batch. All
        /// later draws this frame go to jankStretchTestRT.
        /// </summary>
        public void BeginDrawFrame(int iFirstXTile, int iFirstYTile, float fSize, double fShakeX, double fShakeY, int iBackgroundColorModifier)
        {
            this.CheckDisposedTextures();
            this.fTileSizeThisFrame = fSize;
            // Window pixels divided by 128 give half the window measured in 64-pixel tiles. For
            // 1280x720 that is 10 and 5.
            int iHalfWindowTilesX = (int)fWindowXSize / 128;
            int iHalfWindowTilesY = (int)fWindowYSize / 128;
            if (this.bCameraInChaseMode)
            {
                // Chase mode puts the anchor at the window's center by moving the top-left corner
                // back by half the window.
                Vector2 vector = this.theGame.vCameraAnchor - new Vector2(iHalfWindowTilesX, iHalfWindowTilesY);
                fCameraXPosition = vector.X;
                fCameraYPosition = vector.Y;
            }
            this.graphics.GraphicsDevice.SetRenderTarget(null);
            this.graphics.GraphicsDevice.Clear(Color.Black);
            this.graphics.GraphicsDevice.SetRenderTarget(this.jankStretchTestRT);
            this.graphics.GraphicsDevice.Clear(Color.Black);
            // The lower bound is applied first, so a world smaller than the window can still leave
            // a negative position. With a 100-tile world and a 1280-pixel window, X is capped at
            // 80, and Y has one more tile taken off.
            fCameraXPosition = Math.Max(fCameraXPosition, 0f);
            fCameraYPosition = Math.Max(fCameraYPosition, 0f);
            fCameraXPosition = Math.Min(fCameraXPosition, theGame.theCurrentLevel.WorldSizeX - (int)fWindowXSize / 64);
            fCameraYPosition = Math.Min(fCameraYPosition, theGame.theCurrentLevel.WorldSizeY - (int)fWindowYSize / 64 - 1);
            // Shake is added after clamping, so the drawn position can go past the clamped range.
            fXScreenPosThisFrame = fCameraXPosition + (float)fShakeX;
            fYScreenPosThisFrame = fCameraYPosition + (float)fShakeY;
            try
            {
                this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            }
            catch
            {
                // Begin throws when the batch is already begun. Ending it first flushes the
                // pending draws, then a new batch is started.
                this.spriteBatch.End();
                this.spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            }
        }
        /// <summary>
        /// Clears both targets like BeginDrawFrame, but uses a deferred batch with linear clamp
        /// sampling. It must be paired with EndDrawMainMenu.
        /// </summary>
        public void BeginDrawMainMenu()
        {
            this.graphics.GraphicsDevice.SetRenderTarget(null);
            this.graphics.GraphicsDevice.Clear(Color.Black);
            this.graphics.GraphicsDevice.SetRenderTarget(this.jankStretchTestRT);
            this.graphics.GraphicsDevice.Clear(Color.Black);
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.LinearClamp, null, null);
            // Menu textures load only when the top texture is missing or disposed. A change to
            // bLastHeroWasFemale only takes effect at the next such reload, and the bottom and
            // logo are reloaded together with the top.
            if (this.texMainMenuTop == null || this.texMainMenuTop.IsDisposed)
            {
                if (this.theGame.bLastHeroWasFemale)
                {
                    this.texMainMenuTop = GetTextureByName("textures/mm_top_02").Texture;
                }
                else
                {
                    this.texMainMenuTop = GetTextureByName("textures/mm_top").Texture;
                }
                this.texMainMenuBottom = GetTextureByName("textures/mm_bottom").Texture;
                this.texMainMenuLogo = GetTextureByName("textures/mm_logo").Texture;
            }
        }
        public void EndDrawMainMenu()
        {
            // Ends the batch begun in BeginDrawMainMenu before the mouse is drawn and the frame is
            // finished.
            this.spriteBatch.End();
            this.DrawMouse();
            this.FinishDrawRenderToWindow();
        }
        /// <summary>
        /// Each pending award stacks 18 pixels above the previous one, so with two already counted
        /// this returns vecXPLoc with Y reduced by 36. The first award of a batch starts a 3-second
        /// float timer.
        /// </summary>
        public Vector2 GetScreenSpaceXPAwardPosition()
        {
            Vector2 result = this.vecXPLoc;
            result.Y -= (float)(18 * this.iXPAwardCounters);
            if (this.iXPAwardCounters == 0)
            {
                this.fXPAwardFloatTimer = 3f;
            }
            this.iXPAwardCounters++;
            return result;
        }
        public void DrawActor(dmActor pActor, Color tintColor)
        {
            // Draws at the actor's own Location converted to a Vector2.
            DrawActor(pActor, tintColor, (Vector2)pActor.Location);
        }
    }
}
