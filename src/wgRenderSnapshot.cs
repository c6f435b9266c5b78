using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace DungeonMans
{
    /// <summary>
    /// This is a struct, so copies do not share animation state. The dictionaries, however, are
    /// reference types, so two copies with shader params share the same dictionaries.
    /// </summary>
    public struct dmSprite
    {
        //This struct attaches a single requested sprite to a location and color.        
	    public String Name;

        /// <summary>
        /// This string can either be the name of an image, or a "sprite" request.
        /// Sprite requests are an attempt to reduce the memory footprint of our game.
        /// avatarSprite_1_w1_f1 - avatarSprite is the name of the item, 1 is the type we want (head, club, chest, etc.),
        /// w1 is the weapon, 1 in this case being the first subimage of the avatarSprite image.
        /// cSprite is the same thing, only the s is replaced with a c.
        /// f1 is the frame of weapon animation.  This will hopefully be corrected in the future,
        /// but for now, it's a hacky solution to get our files into viable sizes.
        /// Later on, there must be a way to automatically swap in and out images so that our weapon
        /// can animate, but that can wait.  Right now, just show that it's being used.
        /// 
        /// Usage of sprite- when requesting S will get the sprite from the server, no longer using subimages.
        /// the client now uses Texture2D[] rendererWeaponSpriteCache as seen in wg2DRenderer.cs to grab this texture
        /// in the draw metod.  It has been expanded to a 3d array to hold multiple direction sprites.  
        /// it is generated during loadsourcesprites.
        /// THE VALUE OF TEXTURE_DIRECTIONS IS REFLECTED IN THOSE TWO SPOTS AND THOSE TWO SPOTS ONLY
        /// </summary>
	    public String TextureName;	
        public int iTextureID;	// this stores the number of the texture in our list, for fast referencing

        //Position
	    //The following three variables will be used for animations.  TBD.  They are now !, though, which
	    //means the animations COULD work, they just aren't coded in yet.
	    public int xLoc, yLoc, iXVariance;
	    public int Width, Height;
	    //So, the idea here is if we just have the screen dimensions, we can copy a 1280x720 image split twice right.
	    //We'll add to iXVariance, work with ... i dunno, math.  Something, and then BAM!  We are drawing everything correctly!
	    //Still need a shader to make it work, though.  Hopefully the blur is smooth.
	    public int ScreenWidth, ScreenHeight;
        //xLoc and yLoc are the cells of the image that the game cooridinates are at.

	    public float drawSort;
	    public Color magicEffectDrawColor;  //The game treats this as an ontop color draw effect.  We pass through

	    //Animation!
	    public float fAnimTime;
	    public dmAnimation currentAnim;
	    public int iAnimFrame;
	    public int xAnimLoc;
	    public int yAnimLoc;

	    public bool bDrawSuperSaiyanEffect;

        public List<string> layerSprites;
        public List<Color> layerColors;

	    /// <summary>
	    /// Fancy shader effect for a sprite.
	    /// The effect itself is global, stored in wg2DRenderer and every sprite that has this set
	    /// to a given value gets drawn with that shader.
	    /// </summary>
	    public Effect fancyShader;
	    public Dictionary<string, float> shaderFloats;
	    public Dictionary<string, Vector4> shaderVecs;
		
		/// <summary>
		/// The dictionaries are created lazily, so sprites without shader params carry no
		/// allocation.
		/// </summary>
		public void SetShaderParam(String key, float value)
		{
			if (shaderFloats == null)
				shaderFloats = new Dictionary<String, float>();
			shaderFloats[key] = value;
		}
		
		public void SetShaderParam(String key, Vector4 value)
		{
			if (shaderVecs == null)
				shaderVecs = new Dictionary<String, Vector4>();
			shaderVecs[key] = value;
		}
		
		/// <summary>
		/// fancyShader must be set whenever any parameter is stored. Every key must name a
		/// parameter in the effect, or the lookup yields null and SetValue fails.
		/// </summary>
		public void ApplyShaderParameters()
		{
			if (shaderFloats != null)
			{
				foreach (KeyValuePair<string, float> pair in shaderFloats)
				{
					fancyShader.Parameters[pair.Key].SetValue(pair.Value);
				}
			}
			if (shaderVecs != null)
			{
				foreach (KeyValuePair<string, Vector4> pair in shaderVecs)
				{
					fancyShader.Parameters[pair.Key].SetValue(pair.Value);
				}
			}
		}
		
        public void PlayAnim(String strAnim, wg2DRenderer theRenderer)
        {
            dmAnimation newAnim = theRenderer.GetAnimByName(strAnim);
            if (newAnim != null)
                PlayAnim(newAnim);
        }

        public void PlayAnim(dmAnimation newAnim)
        {
            currentAnim = newAnim;
            iAnimFrame = 0;
            fAnimTime = 0;  //this starts a new animation from zero
            if (newAnim != null)
            {
                if (newAnim.frameList.Count > 1)
                {
                    // For animations with two or more frames, the start time is randomized within
                    // the second frame's duration (frameList[1]), so identical sprites do not play
                    // in sync. For example, 0.2s * 0.5 gives 0.1s.
                    if (newAnim.bRandomizeFirstFrameTime || newAnim.bStartRandom)
                    {
                        //set the first amount of time randomly?
                        fAnimTime = newAnim.frameList[1].fTimeToPlay * (float)dmUtilities.RandomDouble();
                    }
                }
            }
        }

        public void StopAnim()
        {
            currentAnim = null;
            iAnimFrame = 0;
            fAnimTime = 0;
        }
    }

    public class dmAnimation
    {
        public String Name;
        public List<dmAnimationFrame> frameList;
        public bool bLoop;
        public float fEndTime;      //time we're supposed to be done at
        public bool bRandomizeFirstFrameTime;
        public bool bStartRandom;

        public dmAnimation()
        {
        }
    }
}
