// Stand-in for XNA 4 (Microsoft.Xna.Framework.Graphics: vertex and index buffers, vertex declarations and types): see README.md
// The buffers take their data and keep none of it: GraphicsDevice draws no primitives.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum VertexElementFormat
	{
		Single = 0,
		Vector3 = 2,
		Color = 4,
		Short2 = 6
	}

	public enum VertexElementUsage
	{
		Position = 0,
		Color = 1,
		TextureCoordinate = 2,
		Normal = 3
	}

	public struct VertexElement
	{
		private int offset;
		private VertexElementFormat format;
		private VertexElementUsage usage;
		private int usageIndex;

		public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex)
		{
			this.offset = offset;
			this.format = elementFormat;
			this.usage = elementUsage;
			this.usageIndex = usageIndex;
		}
	}

	public class VertexDeclaration
	{
		private readonly VertexElement[] elements;

		public VertexDeclaration(params VertexElement[] elements)
		{
			if (elements == null || elements.Length == 0)
				throw new ArgumentNullException("elements");
			this.elements = (VertexElement[])elements.Clone();
		}
	}

	public struct VertexPositionColorTexture
	{
		public Vector3 Position;
		public Color Color;
		public Vector2 TextureCoordinate;
	}

	public class VertexBuffer : IDisposable
	{
		internal VertexBuffer(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
		}

		/// <summary>
		/// Drops the data without storing or checking it, unlike XNA, which copies the elements
		/// into the buffer that later draws read.
		/// </summary>
		public void SetData<T>(T[] data) where T : struct
		{
		}

		public void Dispose()
		{
		}
	}

	public class DynamicVertexBuffer : VertexBuffer
	{
		public DynamicVertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage bufferUsage)
			: base(graphicsDevice)
		{
		}

		// The stand-in's device is never lost.
		public bool IsContentLost
		{
			get { return false; }
		}

		public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride, SetDataOptions options) where T : struct
		{
		}
	}

	public class IndexBuffer
	{
		public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int indexCount, BufferUsage usage)
		{
			if (graphicsDevice == null)
				throw new ArgumentNullException("graphicsDevice");
		}

		/// <summary>
		/// Like VertexBuffer.SetData here, the indices are dropped rather than stored as XNA does.
		/// </summary>
		public void SetData<T>(T[] data) where T : struct
		{
		}
	}
}
