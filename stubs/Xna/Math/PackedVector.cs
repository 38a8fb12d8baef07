// Stand-in for XNA Framework 3.x: IPackedVector, the interface of packed vector types such as Color.
namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public interface IPackedVector
    {
        void PackFromVector4(Vector4 vector);
        Vector4 ToVector4();
    }
}
