/*
 * Holds several small, separate game types. ParsedDataBlock turns a row of string fields into
 * typed settings, using defaults for blanks. RIP_Data copies a dead hero's name, sprite and death
 * report into strings for display. EvlatroWriter_XML builds an XML document in memory and writes
 * it to its file stream only on Close. DeadBossSongAndDanceExplosions is driven by a rising timer
 * passed to Update on each call: it lifts, shakes and grows a dying boss, spawns explosions and
 * beams, and EndRoutine then hands the boss back for normal death handling.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Steamworks;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;

namespace DungeonMans
{
	public class ParsedDataBlock
	{
		public string strDescription;

		public int iMinValue;

		public int iMaxValue;

		public int iGranularity;

		public string strDifficulty;

		public EPay2LoseModifiers modifier;

		public string strHeader;

		public string strSection;

		public string strSectionDescription;

		public bool bOnlyCheckbox;

		/// <summary>
		/// Every argument arrives as a string; an unknown or null mod makes Enum.Parse throw, and
		/// non-numeric min, max or gran makes int.Parse throw.
		/// </summary>
		public ParsedDataBlock(string d, string min, string max, string gran, string diff, string mod, string h, string s, string cb, string sd)
		{
			this.strDescription = d;
			this.strDifficulty = diff;
			this.strHeader = h;
			this.strSection = s;
			this.strSectionDescription = sd;
			// Any non-empty text, even "false", turns this flag on.
			this.bOnlyCheckbox = !string.IsNullOrEmpty(cb);
			this.modifier = (EPay2LoseModifiers)Enum.Parse(typeof(EPay2LoseModifiers), mod);
			if (!string.IsNullOrEmpty(min))
			{
				this.iMinValue = int.Parse(min);
			}
			else
			{
				this.iMinValue = 0;
			}
			if (!string.IsNullOrEmpty(max))
			{
				this.iMaxValue = int.Parse(max);
			}
			else
			{
				// A blank max defaults to 1, so with the min default of 0 and granularity 1 a
				// fully blank row gives the range 0..1 in steps of 1.
				this.iMaxValue = 1;
			}
			if (!string.IsNullOrEmpty(gran))
			{
				this.iGranularity = int.Parse(gran);
				return;
			}
			this.iGranularity = 1;
		}
	}
}
namespace DungeonMans
{
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Resource1
	{
		/// <summary>
		/// Created on the first read of ResourceManager and reused for later reads.
		/// </summary>
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (Resource1.resourceMan == null)
				{
					Resource1.resourceMan = new ResourceManager("DungeonMans.Resource1", typeof(Resource1).Assembly);
				}
				return Resource1.resourceMan;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return Resource1.resourceCulture;
			}
			set
			{
				Resource1.resourceCulture = value;
			}
		}

		internal Resource1()
		{
		}
	}
}
namespace DungeonMans
{
	public class RIP_Data
	{
		private dmGame theGame;

		private bool bInitialized;

		private string strNameAndTitle;

		public string strDeathLocation;

		public string strDeathReason;

		private dmSprite spriteHero;

		private dmSprite spriteKiller;

		private string strKillerName;

		private Dictionary<string, string> dictFinalReport;

		public string NameAndTitle
		{
			get
			{
				return this.strNameAndTitle;
			}
		}

		public string DeathLocation
		{
			get
			{
				return this.strDeathLocation;
			}
		}

		public string DeathReason
		{
			get
			{
				return this.strDeathReason;
			}
		}

		public string GearList
		{
			get
			{
				// dictFinalReport stays null until ConvertCharacterToRIPData runs, so this getter
				// and the report getters below throw before then, or if GetGamedataFromHero did
				// not add the key.
				return this.dictFinalReport["gear"];
			}
		}

		public string PerksList
		{
			get
			{
				return this.dictFinalReport["perks"];
			}
		}

		public string StatsList
		{
			get
			{
				return this.dictFinalReport["stats"];
			}
		}

		public string MasteriesList
		{
			get
			{
				return this.dictFinalReport["masteries"];
			}
		}

		public string DeathLog
		{
			get
			{
				return this.dictFinalReport["log"];
			}
		}

		public string FinalCoin
		{
			get
			{
				return this.dictFinalReport["coin"];
			}
		}

		public string FinalXP
		{
			get
			{
				return this.dictFinalReport["xp"];
			}
		}

		public string HintsList
		{
			get
			{
				return this.dictFinalReport["hints"];
			}
		}

		public dmSprite Sprite
		{
			get
			{
				return this.spriteHero;
			}
		}

		public string KillerName
		{
			get
			{
				return this.strKillerName;
			}
		}

		public dmSprite KillerSprite
		{
			get
			{
				return this.spriteKiller;
			}
		}

		public RIP_Data()
		{
			// Init is guarded by bInitialized, so calling it again after construction does
			// nothing; dmUtilities.theGame must already be set when the object is built.
			this.Init();
		}

		public void Init()
		{
			if (this.bInitialized)
			{
				return;
			}
			this.theGame = dmUtilities.theGame;
			this.bInitialized = true;
		}

		public void ConvertCharacterToRIPData(dmHero deadHero, string deathLocation, string  deathReason, dmActor killer)
		{
			this.strNameAndTitle = deadHero.GetHeroNameAndTitle(false);
			this.strDeathReason = deathReason;
			this.strDeathLocation = deathLocation;
			this.spriteHero = this.theGame.theRenderer.GetSpriteByName(deadHero.strHeroSprite);
			this.dictFinalReport = new Dictionary<string, string>();
			dmRecordBook.GetGamedataFromHero(deadHero, this.dictFinalReport);
			// Copying the keys first lets the loop assign dictionary entries without invalidating
			// the enumeration.
			foreach (string key in this.dictFinalReport.Keys.ToList<string>())
			{
				// Each newline gets a following space, so "a\nb" becomes "a\n b".
				this.dictFinalReport[key] = this.dictFinalReport[key].Replace("\n", "\n ");
			}
			// With no killer the name is "none" and spriteKiller keeps its earlier value, which is
			// null on a fresh object.
			if (killer == null)
			{
				this.strKillerName = "none";
				return;
			}
			this.strKillerName = killer.Name;
			this.spriteKiller = killer.sprite;
		}

		public void SaveToRIPFile()
		{
		}

		public void LoadFromRIPFile()
		{
		}
	}
}
namespace DungeonMans
{
	/// <summary>
	/// Writes go into a StringWriter, and only Close sends the buffer to the file stream; Dispose
	/// writes nothing.
	/// </summary>
	public class EvlatroWriter_XML : IDisposable
	{
		private FileStream fsDestinationStream;

		private Stack<string> stackElements;

		private StringWriter stringWriter;

		public EvlatroWriter_XML(FileStream fs)
		{
			this.stackElements = new Stack<string>();
			this.fsDestinationStream = fs;
			this.stringWriter = new StringWriter();
			this.stringWriter.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
		}

		public void Close()
		{
			// Closing the StreamWriter also closes the FileStream passed to the constructor.
			StreamWriter streamWriter = new StreamWriter(this.fsDestinationStream);
			streamWriter.Write(this.stringWriter.ToString());
			streamWriter.Close();
		}

		public void WriteStartElement(string strElement)
		{
			this.stringWriter.Write("<" + strElement + ">");
			// The name is pushed so WriteEndElement can close elements in reverse order; calling
			// WriteEndElement with nothing open makes Pop throw.
			this.stackElements.Push(strElement);
		}

		public void WriteEndElement()
		{
			string elementName = this.stackElements.Pop();
			this.stringWriter.Write("</" + elementName + ">");
		}

		public void WriteElementString(string strElement, string strValue)
		{
			// Null or empty values produce a self-closing tag, while WriteIfNotNullOrEmpty writes
			// nothing for them.
			if (string.IsNullOrEmpty(strValue))
			{
				this.stringWriter.Write("<" + strElement + " />");
				return;
			}
			// The ampersand is replaced first so the entities added next are not escaped again;
			// "a<b&c" becomes "a&lt;b&amp;c". Element names are written without escaping.
			strValue = strValue.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
			this.stringWriter.Write(string.Concat(new string[]
			{
				"<",
				strElement,
				">",
				strValue,
				"</",
				strElement,
				">"
			}));
		}

		public void WriteIfNonZero(string element, int value)
		{
			// A zero value leaves out the element entirely.
			if (value != 0)
			{
				this.stringWriter.Write(string.Concat(new string[]
				{
					"<",
					element,
					">",
					value.ToString(),
					"</",
					element,
					">"
				}));
			}
		}

		public void WriteIfNotNullOrEmpty(string element, string value)
		{
			if (!string.IsNullOrEmpty(value))
			{
				value = value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
				this.stringWriter.Write(string.Concat(new string[]
				{
					"<",
					element,
					">",
					value,
					"</",
					element,
					">"
				}));
			}
		}

		void IDisposable.Dispose()
		{
		}
	}
}
namespace DungeonMans
{
	public class DeadBossSongAndDanceExplosions
	{
		public dmMonster dyingBoss;

		/// <summary>
		/// Timer value after which the next facing flip and explosion burst may happen.
		/// </summary>
		public float flipTimer;

		private List<dmVertex_QuadBeam> deathBeams;

		private List<dmVertex_QuadBeam> explosionCores;

		public void Initialize(dmMonster victim)
		{
			this.dyingBoss = victim;
			this.deathBeams = new List<dmVertex_QuadBeam>();
			this.explosionCores = new List<dmVertex_QuadBeam>();
			this.flipTimer = 0f;
		}

		public void Update(float timer)
		{
			dmGame gWorld = dmUtilities.theGame;
			wg2DRenderer theRenderer = gWorld.theRenderer;

			// Up to 4.8 the boss rises and grows; at timer 2 the offset is -(16+16) = -32 and the
			// draw scale is 0.4.
			if (timer <= 4.8)
			{
				this.dyingBoss.iVerticalOffsetFromBottomOfSprite = (int)(16f + 8f * timer) * -1;
				this.dyingBoss.fActorShake = 0.1f;
				this.dyingBoss.fActorDrawScale = timer * 0.2f;
			}
			// Divides the pixel offset by 64 and scales it by draw size; at timer 2 this is
			// -32/64*0.4 = -0.2, applied to emitter and beam positions.
			float verticalOffset = ((float)this.dyingBoss.iVerticalOffsetFromBottomOfSprite / 64f) * this.dyingBoss.fActorDrawScale;
			if (timer > this.flipTimer && timer < 5f)
			{
				this.dyingBoss.bFacingRight = !this.dyingBoss.bFacingRight;
				// The random delay shrinks as timer nears 5 and is floored at 0.15; at timer 1
				// with a random value of 0.5 it is 4*0.5*0.15 = 0.3.
				float flipDelay = (5f - timer) * (float)dmUtilities.RandomDouble() * 0.15f;
				if (flipDelay < 0.15f)
				{
					flipDelay = 0.15f;
				}
				this.flipTimer = timer + flipDelay;
				// A 1d8 roll below 5 picks the boss-kill explosion, otherwise the impact emitter.
				dmEmitter emitter = (dmUtilities.RollDice("1d8") < 5) ? gWorld.SpawnEmitterFromArchetype("explosion_emitter_boss_kill") : gWorld.SpawnEmitterFromArchetype("foomsplosion_impact_emitter");
				emitter.Location = this.dyingBoss.Location;
				// For random values r and s the emitter moves -1.4+2.6r horizontally and -1.2+2.0s
				// plus the rise offset vertically.
				emitter.SetExactLocation(new Vector2(emitter.Location.X + (float)(-1.4 + dmUtilities.RandomDouble() * 2.6), emitter.Location.Y + (float)(-1.2 + dmUtilities.RandomDouble() * 2.0) + verticalOffset));
				emitter.bCleanOnEnd = true;
				Vector2 worldVector = new Vector2(this.dyingBoss.Location.X + 0.5f, (float)this.dyingBoss.Location.Y);
				dmVertex_QuadBeam beam = gWorld.GenerateRandomBossDeathBeam(worldVector);
				beam.fRotRadsPerSecond = 0.02f;
				beam.fRotRadsPerSecond *= ((dmUtilities.RandomDouble() > 0.5) ? 1f : -1f);
				beam.fRayWidthInDegrees = (float)dmUtilities.RollDice("2d4");
				this.deathBeams.Add(beam);
				// The two cores are spawned only once, during the first burst; growth uses the
				// timer at that moment, so at timer 0 it is -64 and each core starts 96 wide.
				if (this.explosionCores.Count == 0)
				{
					for (int i = 0; i < 2; i++)
					{
						dmVertex_QuadBeam core = (dmVertex_QuadBeam)gWorld.SpawnActorFromArchetype("quad_beam");
						float growth = (timer - 1f) * 64f;
						core.Initialize();
						core.iWidthAtOrigin = 128 + (int)(growth * 0.5f);
						core.iWidthAtDestination = 128 + (int)(growth * 0.5f);
						core.worldOrigin = worldVector;
						core.worldDestination = worldVector;
						core.worldDestination.X = core.worldDestination.X + (1f + growth * 0.5f / 64f);
						core.worldOrigin.X = core.worldOrigin.X - (1f + growth * 0.5f / 64f);
						core.texture = theRenderer.texExplosionCore;
						core.fadeAfter = 10f;
						this.explosionCores.Add(core);
					}
				}
			}
			// Beams follow the rising boss each call; after 4.8 their lifespan is pinned to the
			// timer with fade at 4.8 and end at 5, so they fade out together.
			if (this.deathBeams != null && timer <= 5f)
			{
				foreach (dmVertex_QuadBeam deathBeam in this.deathBeams)
				{
					deathBeam.worldOrigin = new Vector2(this.dyingBoss.Location.X + 0.5f, this.dyingBoss.Location.Y + verticalOffset);
					if (timer > 4.8f)
					{
						deathBeam.lifespan = timer;
						deathBeam.fadeAfter = 4.8f;
						deathBeam.maxLifespan = 5f;
					}
				}
				if (this.explosionCores.Count != 0)
				{
					float coreWidth = 0f;
					if (timer < 4.8f)
					{
						// At timer 4 the width is 4*0.75*128 = 384.
						coreWidth = timer * 0.75f * 128f;
					}
					else
					{
						// After 4.8 width expands fast; at timer 5 it is (3.75+0.2*18)*128 =
						// 940.8, truncated to 940.
						coreWidth = (timer * 0.75f + (timer - 4.8f) * 18f) * 128f;
					}
					Vector2 coreDirection = dmUtilities.RotateVector(new Vector2(1f, 0f), timer * 0.55f);
					for (int j = 0; j < 2; j++)
					{
						// Cores exist only after a burst that also added a beam, so deathBeams[0]
						// is present here.
						this.explosionCores[j].worldOrigin = this.deathBeams[0].worldOrigin;
						this.explosionCores[j].worldDestination = this.deathBeams[0].worldOrigin;
						// Each core spans half its width on each side of the beam origin, with the
						// width divided by 64 for world units.
						this.explosionCores[j].worldDestination += coreDirection * (coreWidth * 0.5f / 64f);
						this.explosionCores[j].worldOrigin -= coreDirection * (coreWidth * 0.5f / 64f);
						this.explosionCores[j].iWidthAtOrigin = (int)coreWidth;
						this.explosionCores[j].iWidthAtDestination = (int)coreWidth;
						this.explosionCores[j].lifespan = timer;
						this.explosionCores[j].fadeAfter = 4.8f;
						this.explosionCores[j].maxLifespan = 5.2f;
						this.explosionCores[j].beamColor = Color.White;
						// The first core uses the timer*0.55 rotation and this reassignment gives
						// the second core timer*-0.15, so the two cross and turn opposite ways.
						coreDirection = dmUtilities.RotateVector(new Vector2(1f, 0f), timer * -0.15f);
					}
				}
			}
		}

		public void EndRoutine()
		{
			// bDontDrawMe makes the routine run once; it hides the boss, flags its death event for
			// handling and leaves the suspended death state.
			if (!this.dyingBoss.bDontDrawMe)
			{
				this.dyingBoss.bDontDrawMe = true;
				this.dyingBoss.bKilledAndNeedToHandleDeadEvent = true;
				this.dyingBoss.bInSuspendedDeathCinemaState = false;
			}
		}
	}
}
