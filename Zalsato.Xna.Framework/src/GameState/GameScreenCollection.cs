/*
 * Game screens keyed by each screen's Name, so two screens with one name cannot both be held. Only
 * this assembly can create the collection.
 */
using System;

namespace Zalsato.Xna.Framework.GameState
{
    public class GameScreenCollection : KeyedGameComponentCollection<String, GameScreen>
    {
        internal GameScreenCollection()
        {

        }

        protected override string GetKeyForItem(GameScreen item)
        {
            return item.Name;
        }
    }
}
