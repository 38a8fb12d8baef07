/*
 * Billboard facing modes; member order matters because the values index technique names.
 */
namespace Burst.Graphics
{
    public enum TAlignMode
    {
        ViewAilgn,
        NormalAlign,
        ModeCount
    }
}
