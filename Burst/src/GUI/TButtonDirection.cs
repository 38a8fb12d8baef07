/*
 * Three small enums for the GUI: a four-way direction, a text alignment and a button layout
 * orientation.
 */
namespace Burst.GUI
{
    public enum TDirection { Up, Down, Left, Right }
    public enum TextAlignMode { Center, Left, Right }
    public enum TButtonDirection { Vertical, Horizontal }
}
