using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DungeonMans
{
	/// <summary>
	/// One corner of a particle quad as the vertexparticle shader reads it. All four corners of a
	/// particle carry the same centre, velocity, random values and creation time; Corner tells the
	/// shader which way (-1 or 1 on each axis) to push that corner out from the centre.
	/// </summary>
	public struct ParticleVertex
	{
		public Short2 Corner;			// which corner of the quad, (-1,-1) to (1,1)
		public Vector3 pos;				// centre of the particle, in pixels
		public Vector3 velocity;		// pixels per second
		public Color randomValues;		// four random bytes the shader varies each particle by
		public float creationTime;		// system time the particle was made; reused as the retire stamp

		public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
		(
			new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
			new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
			new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
			new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
			new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
		);

		// 4 (Short2) + 12 (pos) + 12 (velocity) + 4 (Color) + 4 (time)
		public const int SizeInBytes = 36;
	}
}
