/*
 * The library's message strings. GameServiceMustBeAssignable is a format: {0} is the service
 * instance's type name and {1} the service type's name.
 */
namespace Zalsato.Xna.Framework.Properties
{
    internal static class Resources
    {
        internal static string GameServiceMustBeAssignable
        {
            get { return "The service instance of type {0} is not assignable to the service type {1}."; }
        }
    }
}
