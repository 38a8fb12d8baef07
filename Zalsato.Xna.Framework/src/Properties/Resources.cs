/*
 * The library's message strings, named as the other "Resources.*" messages are. GameServiceMustBeAssignable
 * is a format: {0} is the service instance's type name and {1} the service type's name; GameServiceAlreadyExists
 * and GameServiceNotFound take the service type's name as {0}.
 */
namespace Zalsato.Xna.Framework.Properties
{
    internal static class Resources
    {
        internal static string GameServiceAlreadyExists
        {
            get { return "Resources.GameServiceAlreadyExists: {0}"; }
        }

        internal static string GameServiceMustBeAssignable
        {
            get { return "Resources.GameServiceMustBeAssignable: {0}, {1}"; }
        }

        internal static string GameServiceNotFound
        {
            get { return "Resources.GameServiceNotFound: {0}"; }
        }
    }
}
