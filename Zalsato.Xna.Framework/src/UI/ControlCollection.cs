/*
 * Stores child controls keyed by Name and keeps each control's Parent in step with membership:
 * inserting sets it to the owning control, and removing or clearing sets it to null.
 */
namespace Zalsato.Xna.Framework.UI
{
    public class ControlCollection : KeyedGameComponentCollection<string, Control>
    {
        private Control parent;

        public ControlCollection(Control parent)
        {
            this.parent = parent;
        }      

        protected override string GetKeyForItem(Control item)
        {
            return item.Name;
        }

        protected override void InsertItem(int index, Control item)
        {
            base.InsertItem(index, item);
            item.Parent = parent;
        }

        protected override void RemoveItem(int index)
        {
            // The control is read before the base removal, because after it the index no longer
            // refers to this control.
            var control = this[index];
            base.RemoveItem(index);

            if (control != null)
            {
                control.Parent = null;
            }
        }

        protected override void ClearItems()
        {
            for (var i = 0; i < Count; i++)
            {
                Items[i].Parent = null;
            }

            base.ClearItems();
        }
    }
}
