/*
 * The library's message strings, named as the other "Resources.*" messages are. GameServiceMustBeAssignable
 * is a format: {0} is the service instance's type name and {1} the service type's name.
 */
namespace Zalsato.Xna.Framework.Properties
{
    internal static class Resources
    {
        internal static string GameServiceMustBeAssignable
        {
            get { return "Resources.GameServiceMustBeAssignable: {0}, {1}"; }
        }
    }
}
