// Stand-in for XNA 3.1's renderer (Microsoft.Xna.Framework.Graphics): nothing is drawn. The device
// keeps its states and the vertex buffer set on each stream, a vertex buffer the data last set on
// it; a lookup of an effect parameter or a model bone by name gives one for any name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public enum PrimitiveType { PointList, TriangleList }
    public enum BufferUsage { None, WriteOnly }
    public enum IndexElementSize { SixteenBits }
    public enum SurfaceFormat { Color, Vector2 }
    public enum CullMode { None, CullCounterClockwiseFace }
    public enum Blend { Zero, One, SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum CompareFunction { Greater, Always }
    public enum VertexElementFormat { Single, Vector2, Vector3, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal, PointSize }

    /// <summary>The base of what a device holds; Name is the asset name content was loaded under.</summary>
    public class GraphicsResource : IDisposable
    {
        public string Name = "";

        /// <summary>
        /// Dispose does nothing in this stub, whereas XNA releases the resource.
        /// </summary>
        public void Dispose() { }
    }

    public class RenderState
    {
        public bool DepthBufferEnable = true;
        public bool DepthBufferWriteEnable = true;
        public CullMode CullMode = CullMode.CullCounterClockwiseFace;
        public bool PointSpriteEnable;
        public float PointSize = 1;
        public bool AlphaBlendEnable;
        public BlendFunction AlphaBlendOperation;
        public Blend SourceBlend = Blend.One;
        public Blend DestinationBlend = Blend.Zero;
        public bool SeparateAlphaBlendEnabled;
        public bool AlphaTestEnable;
        public CompareFunction AlphaFunction = CompareFunction.Always;
        public int ReferenceAlpha;
    }

    public class PresentationParameters
    {
        public SurfaceFormat BackBufferFormat = SurfaceFormat.Color;
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer;

        /// <summary>
        /// Only the buffer is kept; the offset and stride are ignored, while XNA reads vertices
        /// from that offset in steps of the stride.
        /// </summary>
        public void SetSource(VertexBuffer buffer, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = buffer;
        }
    }

    public class GraphicsDevice
    {
        private RenderState renderState = new RenderState();
        private PresentationParameters presentationParameters = new PresentationParameters();
        private VertexStream[] vertices = { new VertexStream(), new VertexStream() };
        private RenderTarget2D[] renderTargets = new RenderTarget2D[4];

        public VertexDeclaration VertexDeclaration;
        public IndexBuffer Indices;

        public RenderState RenderState { get { return renderState; } }
        public PresentationParameters PresentationParameters { get { return presentationParameters; } }
        public VertexStream[] Vertices { get { return vertices; } }

        public void SetRenderTarget(int index, RenderTarget2D target)
        {
            renderTargets[index] = target;
        }

        public RenderTarget2D GetRenderTarget(int index)
        {
            return renderTargets[index];
        }

        public void DrawPrimitives(PrimitiveType type, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType type, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }
        public void DrawUserPrimitives<T>(PrimitiveType type, T[] vertexData, int vertexOffset, int primitiveCount) { }
    }

    public class Texture : GraphicsResource { }
    public class Texture2D : Texture { }
    public class TextureCube : Texture { }

    public class RenderTarget2D : GraphicsResource
    {
        private Texture2D texture = new Texture2D();

        public RenderTarget2D(GraphicsDevice device, int width, int height, int mipLevels, SurfaceFormat format) { }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat format, VertexElementMethod method, VertexElementUsage usage, byte usageIndex) { }
    }

    public class VertexDeclaration : GraphicsResource
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements) { }
    }

    /// <summary>Keeps a copy of the last data set on it.</summary>
    public class VertexBuffer : GraphicsResource
    {
        public Array Data;

        /// <summary>
        /// Both constructors ignore their arguments and allocate nothing, unlike XNA, which sizes
        /// the buffer from them; Data stays null until SetData is called.
        /// </summary>
        public VertexBuffer(GraphicsDevice device, int sizeInBytes, BufferUsage usage) { }
        public VertexBuffer(GraphicsDevice device, Type vertexType, int elementCount, BufferUsage usage) { }

        public void SetData<T>(T[] data)
        {
            Data = (T[])data.Clone();
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        public IndexBuffer(GraphicsDevice device, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize) { }

        /// <summary>
        /// The indices are dropped here, where XNA copies them into the buffer.
        /// </summary>
        public void SetData<T>(T[] data) { }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        public static int SizeInBytes { get { return 16; } }
    }

    public struct VertexPositionNormalTexture
    {
        public Vector3 Position;
        public Vector3 Normal;
        public Vector2 TextureCoordinate;

        public VertexPositionNormalTexture(Vector3 position, Vector3 normal, Vector2 textureCoordinate)
        {
            Position = position;
            Normal = normal;
            TextureCoordinate = textureCoordinate;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public static int SizeInBytes { get { return 32; } }
    }

    public class EffectParameter
    {
        public void SetValue(float value) { }
        public void SetValue(Vector3 value) { }
        public void SetValue(Vector4 value) { }
        public void SetValue(Matrix value) { }
        public void SetValue(Texture value) { }
    }

    /// <summary>Gives an item for any name asked for, made the first time that name is asked for.</summary>
    public class NamedCollection<T> : IEnumerable<T> where T : new()
    {
        private Dictionary<string, T> items = new Dictionary<string, T>();

        public T this[string name]
        {
            get
            {
                T item;
                // A name not yet asked for is added here; XNA's effect parameter lookup gives null
                // for a name the effect lacks.
                if (!items.TryGetValue(name, out item))
                {
                    item = Create();
                    items.Add(name, item);
                }
                return item;
            }
        }

        public int Count { get { return items.Count; } }

        protected virtual T Create() { return new T(); }

        public IEnumerator<T> GetEnumerator() { return items.Values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class EffectPass
    {
        public void Begin() { }
        public void End() { }
    }

    public class EffectTechnique
    {
        /// <summary>
        /// Every technique has three passes here, whatever the effect; in XNA the count comes from
        /// the compiled effect.
        /// </summary>
        private EffectPass[] passes = { new EffectPass(), new EffectPass(), new EffectPass() };

        public EffectPass[] Passes { get { return passes; } }
    }

    public class Effect : GraphicsResource
    {
        private NamedCollection<EffectParameter> parameters = new NamedCollection<EffectParameter>();
        private EffectTechnique[] techniques = { new EffectTechnique() };

        public NamedCollection<EffectParameter> Parameters { get { return parameters; } }
        public EffectTechnique[] Techniques { get { return techniques; } }
        /// <summary>
        /// This is always the first technique and cannot be set, while XNA lets a caller set it.
        /// </summary>
        public EffectTechnique CurrentTechnique { get { return techniques[0]; } }

        public void Begin() { }
        public void End() { }
        public void CommitChanges() { }

        public Effect Clone(GraphicsDevice device)
        {
            // Only the name is copied; XNA's clone also carries over the parameter values, which
            // this clone starts without.
            Effect clone = new Effect();
            clone.Name = Name;
            return clone;
        }
    }

    public class ModelBone
    {
        public Matrix Transform = Matrix.Identity;
        public int Index;
    }

    /// <summary>Numbers its bones in the order they are first asked for.</summary>
    public class ModelBoneCollection : NamedCollection<ModelBone>
    {
        protected override ModelBone Create()
        {
            ModelBone bone = new ModelBone();
            bone.Index = Count;
            return bone;
        }
    }

    public class ModelMeshPart
    {
        public Effect Effect;
    }

    public class ModelMesh
    {
        public List<ModelMeshPart> MeshParts = new List<ModelMeshPart>();
        public ModelBone ParentBone;

        public IEnumerable<Effect> Effects
        {
            get
            {
                foreach (ModelMeshPart part in MeshParts)
                    yield return part.Effect;
            }
        }

        public void Draw() { }
    }

    /// <summary>A blank model: no meshes, and a bone for any name asked for, with no parent bone.</summary>
    public class Model
    {
        private ModelBoneCollection bones = new ModelBoneCollection();

        public List<ModelMesh> Meshes = new List<ModelMesh>();
        public ModelBoneCollection Bones { get { return bones; } }

        /// <summary>A bone's absolute transform is its own, as no bone has a parent.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in bones)
                destinationBoneTransforms[bone.Index] = bone.Transform;
        }
    }
}
