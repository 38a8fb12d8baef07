/*
 * Constraint states numbered 0, 1 and 2: None, Disabled and Registered.
 */
namespace Zalsato.Xna.Framework.Physics
{
    public enum ConstraintFlags : int
    {
        None = 0,
        Disabled = 1,
        Registered = 2
    }
}
