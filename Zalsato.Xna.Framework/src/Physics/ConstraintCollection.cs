/*
 * The constraints acting on a rigid body, or the contacts of a collision group. Reset marks each
 * one as not satisfied, so the solver visits it again after an impulse has changed the body.
 */
using System.Collections.Generic;

namespace Zalsato.Xna.Framework.Physics
{
    public class ConstraintCollection
    {
        public ConstraintCollection()
        {
            this.Items = new List<Constraint>();
        }

        public IList<Constraint> Items { get; private set; }

        public void Reset()
        {
            for (int i = 0; i < this.Items.Count; i++)
            {
                this.Items[i].satisfied = false;
            }
        }
    }
}
