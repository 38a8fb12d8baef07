using Microsoft.Xna.Framework.Content;
using Zalsato.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Content
{
    /// <summary>
    /// Defines an <see cref="Animation"/> XNB reader.
    /// </summary>
    public class AnimationReader : ContentTypeReader<Animation>
    {
        /// <summary>
        /// Reads an <see cref="Animation"/> from XNB data.
        /// </summary>
        /// <param name="input">Content reader.</param>
        /// <param name="existingInstance">Preallocated <see cref="Animation"/>.</param>
        /// <returns>An <see cref="Animation"/>.</returns>
        protected override Animation Read(ContentReader input, Animation existingInstance)
        {
            return Animation.Read(input);
        }
    }
}
