/*
 * Event handler signature following the sender/args pattern, carrying a CollisionGroupEventArgs.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.Physics
{
    public delegate void CollisionGroupEventHandler(object sender, CollisionGroupEventArgs e);
}
