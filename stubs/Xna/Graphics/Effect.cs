// Stand-in for XNA Framework 3.x: effects, which keep their techniques and the parameter values set, and run no shader.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Effect : GraphicsResource
    {
        private EffectTechnique currentTechnique;

        internal Effect(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
        }

        protected Effect(GraphicsDevice graphicsDevice, Effect cloneSource)
            : this(graphicsDevice)
        {
            foreach (EffectParameter parameter in cloneSource.Parameters)
                Parameters.Add(parameter.Clone());
            foreach (EffectTechnique technique in cloneSource.Techniques)
                _ = Techniques[technique.Name];
            CurrentTechnique = Techniques[cloneSource.CurrentTechnique.Name];
        }

        public EffectParameterCollection Parameters { get; private set; }
        public EffectTechniqueCollection Techniques { get; private set; }

        public EffectTechnique CurrentTechnique
        {
            get { return currentTechnique ?? (currentTechnique = Techniques[0]); }
            set { currentTechnique = value; }
        }

        public virtual Effect Clone(GraphicsDevice device)
        {
            return new Effect(device, this);
        }

        /// <summary>
        /// Begin, End and CommitChanges do nothing here, whereas XNA applies the effect's shaders
        /// and parameter values to the device; values set stay only in the parameters.
        /// </summary>
        public void Begin()
        {
        }

        public void Begin(SaveStateMode saveStateMode)
        {
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
        }
    }

    /// <summary>
    /// This pool holds nothing. In XNA an effect pool shares the parameters marked shared among the
    /// effects made with it, while BasicEffect here ignores the pool it is given.
    /// </summary>
    public class EffectPool
    {
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device, EffectPool effectPool)
            : base(device)
        {
            World = View = Projection = Matrix.Identity;
            DiffuseColor = SpecularColor = Vector3.One;
            SpecularPower = 16f;
            Alpha = 1f;
        }

        private BasicEffect(GraphicsDevice device, BasicEffect clone)
            : base(device, clone)
        {
        }

        public override Effect Clone(GraphicsDevice device)
        {
            return new BasicEffect(device, this);
        }

        public Matrix World { get { return Parameters["World"].GetValueMatrix(); } set { Parameters["World"].SetValue(value); } }
        public Matrix View { get { return Parameters["View"].GetValueMatrix(); } set { Parameters["View"].SetValue(value); } }
        public Matrix Projection { get { return Parameters["Projection"].GetValueMatrix(); } set { Parameters["Projection"].SetValue(value); } }
        public Vector3 DiffuseColor { get { return Parameters["DiffuseColor"].GetValueVector3(); } set { Parameters["DiffuseColor"].SetValue(value); } }
        public Vector3 SpecularColor { get { return Parameters["SpecularColor"].GetValueVector3(); } set { Parameters["SpecularColor"].SetValue(value); } }
        public Vector3 EmissiveColor { get { return Parameters["EmissiveColor"].GetValueVector3(); } set { Parameters["EmissiveColor"].SetValue(value); } }
        public float SpecularPower { get { return Parameters["SpecularPower"].GetValueSingle(); } set { Parameters["SpecularPower"].SetValue(value); } }
        public float Alpha { get { return Parameters["Alpha"].GetValueSingle(); } set { Parameters["Alpha"].SetValue(value); } }
        public Texture2D Texture { get { return Parameters["BasicTexture"].GetValueTexture2D(); } set { Parameters["BasicTexture"].SetValue(value); } }
        public bool TextureEnabled { get { return Parameters["TextureEnabled"].GetValueBoolean(); } set { Parameters["TextureEnabled"].SetValue(value); } }
        public bool VertexColorEnabled { get { return Parameters["VertexColorEnabled"].GetValueBoolean(); } set { Parameters["VertexColorEnabled"].SetValue(value); } }

        /// <summary>
        /// Only LightingEnabled is set here. XNA's EnableDefaultLighting also sets up three
        /// directional lights and an ambient light color, which this stub leaves unset.
        /// </summary>
        public void EnableDefaultLighting()
        {
            Parameters["LightingEnabled"].SetValue(true);
        }
    }

    /// <summary>Parameters by name or index; a name or index not yet held is added when asked, since the effect files are missing.</summary>
    public sealed class EffectParameterCollection : IEnumerable<EffectParameter>
    {
        private readonly List<EffectParameter> parameters = new List<EffectParameter>();

        internal EffectParameterCollection()
        {
        }

        /// <summary>
        /// XNA gives null for a name it does not hold, so code that checks for null never sees it
        /// here, and a misspelled name quietly makes a new parameter.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                foreach (EffectParameter parameter in parameters)
                    if (parameter.Name == name)
                        return parameter;
                return Add(new EffectParameter(name));
            }
        }

        public EffectParameter this[int index]
        {
            get
            {
                while (parameters.Count <= index)
                    Add(new EffectParameter(string.Empty));
                return parameters[index];
            }
        }

        internal EffectParameter Add(EffectParameter parameter)
        {
            parameters.Add(parameter);
            return parameter;
        }

        public IEnumerator<EffectParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class EffectParameter
    {
        private object value;

        internal EffectParameter(string name)
        {
            Name = name;
            Elements = new EffectParameterCollection();
            StructureMembers = new EffectParameterCollection();
        }

        public string Name { get; private set; }
        public EffectParameterCollection Elements { get; private set; }
        public EffectParameterCollection StructureMembers { get; private set; }

        internal EffectParameter Clone()
        {
            EffectParameter clone = new EffectParameter(Name);
            clone.value = value is System.Array ? ((System.Array)value).Clone() : value;
            foreach (EffectParameter element in Elements)
                clone.Elements.Add(element.Clone());
            foreach (EffectParameter member in StructureMembers)
                clone.StructureMembers.Add(member.Clone());
            return clone;
        }

        /// <summary>
        /// A value of another type, or no value set yet, gives the type's default here; XNA throws
        /// InvalidCastException when the parameter's type does not match.
        /// </summary>
        private T Get<T>()
        {
            return value is T ? (T)value : default(T);
        }

        public void SetValue(bool value) { this.value = value; }
        public void SetValue(int value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(float[] value) { this.value = value.Clone(); }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector2[] value) { this.value = value.Clone(); }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector3[] value) { this.value = value.Clone(); }
        public void SetValue(Vector4 value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Matrix[] value) { this.value = value.Clone(); }
        public void SetValue(Texture value) { this.value = value; }

        public bool GetValueBoolean() { return Get<bool>(); }
        public int GetValueInt32() { return Get<int>(); }
        public float GetValueSingle() { return Get<float>(); }
        public Vector3 GetValueVector3() { return Get<Vector3>(); }
        public Matrix GetValueMatrix() { return Get<Matrix>(); }
        public Matrix[] GetValueMatrixArray(int count) { Matrix[] values = new Matrix[count]; System.Array.Copy(Get<Matrix[]>(), values, count); return values; }
        public Texture2D GetValueTexture2D() { return value as Texture2D; }
    }

    public sealed class EffectTechnique
    {
        internal EffectTechnique(string name)
        {
            Name = name;
            // Every technique gets exactly one pass here, while XNA takes the passes of each
            // technique from the compiled effect.
            Passes = new EffectPassCollection(new EffectPass());
        }

        public string Name { get; private set; }
        public EffectPassCollection Passes { get; private set; }
    }

    /// <summary>Techniques by name or index; one not yet held is added when asked, since the effect files are missing.</summary>
    public sealed class EffectTechniqueCollection : IEnumerable<EffectTechnique>
    {
        private readonly List<EffectTechnique> techniques = new List<EffectTechnique>();

        internal EffectTechniqueCollection()
        {
        }

        public EffectTechnique this[string name]
        {
            get
            {
                foreach (EffectTechnique technique in techniques)
                    if (technique.Name == name)
                        return technique;
                techniques.Add(new EffectTechnique(name));
                return techniques[techniques.Count - 1];
            }
        }

        public EffectTechnique this[int index]
        {
            get
            {
                while (techniques.Count <= index)
                    techniques.Add(new EffectTechnique("Technique" + techniques.Count));
                return techniques[index];
            }
        }

        public IEnumerator<EffectTechnique> GetEnumerator()
        {
            return techniques.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class EffectPass
    {
        internal EffectPass()
        {
        }

        public void Begin()
        {
        }

        public void End()
        {
        }
    }

    public sealed class EffectPassCollection : IEnumerable<EffectPass>
    {
        private readonly EffectPass[] passes;

        internal EffectPassCollection(params EffectPass[] passes)
        {
            this.passes = passes;
        }

        public int Count { get { return passes.Length; } }
        public EffectPass this[int index] { get { return passes[index]; } }

        public IEnumerator<EffectPass> GetEnumerator()
        {
            return ((IEnumerable<EffectPass>)passes).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
