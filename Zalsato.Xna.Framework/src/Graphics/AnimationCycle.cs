/*
 * Modes for playing an animation, numbered 0–2: once, looping or clamped.
 */
namespace Zalsato.Xna.Framework.Graphics
{
    public enum AnimationCycle : int
    {
        Once = 0,
        Loop = 1,
        Clamp = 2
    }
}
