// Stand-in for the XNAnimation library: the basic effect a skinned model's parts are drawn with; it keeps its diffuse map and material and runs no shader.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNAnimation.Effects
{
    public class SkinnedModelBasicEffect : Effect
    {
        // The XNA stand-in's Effect has no public constructor, only the one that clones, so a blank BasicEffect is cloned.
        public SkinnedModelBasicEffect(GraphicsDevice graphicsDevice, EffectPool effectPool)
            : base(graphicsDevice, new BasicEffect(graphicsDevice, effectPool))
        {
            Material = new Material();
        }

        public Texture2D DiffuseMap { get; set; }
        public Material Material { get; private set; }
    }

    public class Material
    {
        public Material()
        {
            DiffuseColor = SpecularColor = Vector3.One;
        }

        public Vector3 DiffuseColor { get; set; }
        public Vector3 SpecularColor { get; set; }
    }
}
