// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics: Effect, BasicEffect, EffectParameter, EffectTechnique, EffectPass): see README.md
// No shaders run: an effect takes its parameters and passes and changes nothing that is drawn. Every parameter
// name answers (the placeholder effects have no list of names), and there is one technique with one pass.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	public class Effect
	{
		private readonly EffectParameterCollection parameters = new EffectParameterCollection();
		private readonly EffectTechnique currentTechnique = new EffectTechnique();

		// Made by ContentManager.Load<Effect>(name).
		internal Effect(GraphicsDevice graphicsDevice)
		{
		}

		public EffectParameterCollection Parameters
		{
			get { return parameters; }
		}

		public EffectTechnique CurrentTechnique
		{
			get { return currentTechnique; }
		}
	}

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device)
			: base(device)
		{
			if (device == null)
				throw new ArgumentNullException("device");
		}

		public bool VertexColorEnabled { get; set; }

		public bool TextureEnabled { get; set; }

		public Texture2D Texture { get; set; }

		public Matrix World { get; set; }

		public Matrix View { get; set; }

		public Matrix Projection { get; set; }
	}

	public sealed class EffectParameterCollection
	{
		private readonly Dictionary<string, EffectParameter> byName = new Dictionary<string, EffectParameter>();

		internal EffectParameterCollection()
		{
		}

		/// <summary>
		/// Any name gives a parameter here, made on first use and kept for later calls; XNA gives
		/// null for a name the effect does not declare.
		/// </summary>
		public EffectParameter this[string name]
		{
			get
			{
				EffectParameter parameter;
				if (!byName.TryGetValue(name, out parameter))
				{
					parameter = new EffectParameter();
					byName[name] = parameter;
				}
				return parameter;
			}
		}
	}

	// Keeps the last value set.
	public sealed class EffectParameter
	{
		private object value;

		internal EffectParameter()
		{
		}

		public void SetValue(float value)
		{
			this.value = value;
		}

		public void SetValue(Vector2 value)
		{
			this.value = value;
		}

		public void SetValue(Vector3 value)
		{
			this.value = value;
		}

		public void SetValue(Vector4 value)
		{
			this.value = value;
		}

		public void SetValue(Matrix value)
		{
			this.value = value;
		}

		public void SetValue(Texture value)
		{
			this.value = value;
		}
	}

	public sealed class EffectTechnique
	{
		private readonly EffectPassCollection passes = new EffectPassCollection();

		internal EffectTechnique()
		{
		}

		public EffectPassCollection Passes
		{
			get { return passes; }
		}
	}

	public sealed class EffectPassCollection : IEnumerable<EffectPass>
	{
		private readonly EffectPass[] passes = new EffectPass[] { new EffectPass() };

		internal EffectPassCollection()
		{
		}

		public EffectPass this[int index]
		{
			get { return passes[index]; }
		}

		public IEnumerator<EffectPass> GetEnumerator()
		{
			return ((IEnumerable<EffectPass>)passes).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return passes.GetEnumerator();
		}
	}

	public sealed class EffectPass
	{
		internal EffectPass()
		{
		}

		/// <summary>
		/// The body is empty here; in XNA, Apply sets the pass's shaders and states on the device
		/// before drawing.
		/// </summary>
		public void Apply()
		{
		}
	}
}
