// Stand-in for XNA Framework 3.x: models, their bones, meshes and mesh parts. Public constructors let a caller build a model, since no model file exists.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
    public sealed class Model
    {
        public Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }

        /// <summary>Each bone's transform times its parent's absolute transform; parents come before their children.</summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            foreach (ModelBone bone in Bones)
                destinationBoneTransforms[bone.Index] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
        }
    }

    public sealed class ModelBone
    {
        public ModelBone(string name, int index, Matrix transform, ModelBone parent)
        {
            Name = name;
            Index = index;
            Transform = transform;
            Parent = parent;
        }

        public string Name { get; private set; }
        public int Index { get; private set; }
        public Matrix Transform { get; set; }
        public ModelBone Parent { get; private set; }
    }

    public sealed class ModelMesh
    {
        public ModelMesh(ModelBone parentBone, BoundingSphere boundingSphere, VertexBuffer vertexBuffer, IndexBuffer indexBuffer, IList<ModelMeshPart> meshParts)
        {
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            VertexBuffer = vertexBuffer;
            IndexBuffer = indexBuffer;
            MeshParts = new ModelMeshPartCollection(meshParts);
        }

        public ModelBone ParentBone { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public VertexBuffer VertexBuffer { get; private set; }
        public IndexBuffer IndexBuffer { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }

        public ModelEffectCollection Effects
        {
            get
            {
                List<Effect> effects = new List<Effect>();
                foreach (ModelMeshPart part in MeshParts)
                    if (part.Effect != null && !effects.Contains(part.Effect))
                        effects.Add(part.Effect);
                return new ModelEffectCollection(effects);
            }
        }

        /// <summary>
        /// Unlike XNA, this Draw calls neither Begin nor End on a part's effect or on its passes;
        /// it only sets the vertex stream, indices and declaration and counts one draw per pass of
        /// the current technique.
        /// </summary>
        public void Draw()
        {
            GraphicsDevice device = VertexBuffer.GraphicsDevice;
            foreach (ModelMeshPart part in MeshParts)
            {
                device.Vertices[0].SetSource(VertexBuffer, part.StreamOffset, part.VertexStride);
                device.Indices = IndexBuffer;
                device.VertexDeclaration = part.VertexDeclaration;
                foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes)
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
            }
        }
    }

    public sealed class ModelMeshPart
    {
        public ModelMeshPart(int streamOffset, int baseVertex, int numVertices, int startIndex, int primitiveCount, int vertexStride, VertexDeclaration vertexDeclaration, Effect effect)
        {
            StreamOffset = streamOffset;
            BaseVertex = baseVertex;
            NumVertices = numVertices;
            StartIndex = startIndex;
            PrimitiveCount = primitiveCount;
            VertexStride = vertexStride;
            VertexDeclaration = vertexDeclaration;
            Effect = effect;
        }

        public int StreamOffset { get; private set; }
        public int BaseVertex { get; private set; }
        public int NumVertices { get; private set; }
        public int StartIndex { get; private set; }
        public int PrimitiveCount { get; private set; }
        public int VertexStride { get; private set; }
        public VertexDeclaration VertexDeclaration { get; private set; }
        public Effect Effect { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list) : base(list) { }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list) : base(list) { }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list) : base(list) { }
    }

    public sealed class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list) : base(list) { }
    }
}
