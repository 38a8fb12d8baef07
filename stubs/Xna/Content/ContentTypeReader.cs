// Stand-in for XNA Framework 3.x: the readers that build content objects from a ContentReader.
using System;

namespace Microsoft.Xna.Framework.Content
{
    public abstract class ContentTypeReader
    {
        /// <summary>
        /// The targetType argument is dropped in this stub, while XNA keeps it and exposes it as
        /// TargetType.
        /// </summary>
        protected ContentTypeReader(Type targetType)
        {
        }

        protected internal abstract object Read(ContentReader input, object existingInstance);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected ContentTypeReader()
            : base(typeof(T))
        {
        }

        protected internal override object Read(ContentReader input, object existingInstance)
        {
            return Read(input, existingInstance == null ? default(T) : (T)existingInstance);
        }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }
}
