// Stand-in for XNA Framework 3.x: the binary reader that content type readers read from.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// The stand-in's own plain content format, written with a BinaryWriter. An .xnb file holds
    /// one object, and an object (at the top of a file or read by ReadObject) is written as:
    ///   string  the reader name: "" for null; "System.String" or "System.TimeSpan" for those
    ///           built-in values; otherwise the full (or assembly-qualified) name of a
    ///           ContentTypeReader subclass with a parameterless constructor, such as
    ///           "Zalsato.Xna.Framework.Content.AnimationReader";
    ///   data    a string (Write(string)), a TimeSpan as its Int64 ticks, or whatever the named
    ///           reader reads (ReadMatrix reads 16 Singles, M11 to M44).
    /// </summary>
    public sealed class ContentReader : BinaryReader
    {
        private string assetName;

        internal ContentReader(ContentManager contentManager, Stream input, string assetName)
            : base(input)
        {
            this.assetName = assetName;
        }

        public T ReadObject<T>()
        {
            string readerName = ReadString();
            object value;
            switch (readerName)
            {
                case "":
                    value = null;
                    break;
                case "System.String":
                    value = ReadString();
                    break;
                case "System.TimeSpan":
                    value = new TimeSpan(ReadInt64());
                    break;
                default:
                    value = FindReader(readerName).Read(this, null);
                    break;
            }
            if (value == null && default(T) == null)
                return default(T);
            if (!(value is T))
                throw new InvalidOperationException(string.Format("{0}: read {1}, not {2}.", assetName, readerName, typeof(T)));
            return (T)value;
        }

        public Matrix ReadMatrix()
        {
            Matrix m = new Matrix();
            m.M11 = ReadSingle(); m.M12 = ReadSingle(); m.M13 = ReadSingle(); m.M14 = ReadSingle();
            m.M21 = ReadSingle(); m.M22 = ReadSingle(); m.M23 = ReadSingle(); m.M24 = ReadSingle();
            m.M31 = ReadSingle(); m.M32 = ReadSingle(); m.M33 = ReadSingle(); m.M34 = ReadSingle();
            m.M41 = ReadSingle(); m.M42 = ReadSingle(); m.M43 = ReadSingle(); m.M44 = ReadSingle();
            return m;
        }

        private ContentTypeReader FindReader(string readerName)
        {
            Type type = Type.GetType(readerName);
            foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (type == null)
                    type = assembly.GetType(readerName);
            }
            if (type == null || !typeof(ContentTypeReader).IsAssignableFrom(type))
                throw new InvalidOperationException(string.Format("{0}: no content type reader {1}.", assetName, readerName));
            return (ContentTypeReader)Activator.CreateInstance(type, true);
        }
    }
}
