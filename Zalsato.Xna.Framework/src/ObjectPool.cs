/*
 * Hands out reusable instances of T from a stack, making a new one with the parameterless
 * constructor whenever the stack is empty, and takes instances back onto the stack when recycled.
 * Instances come back last in, first out, with whatever state they had when recycled.
 */
using System.Collections.Generic;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// A simple object pool to avoid recurring memory allocations.
    /// </summary>
    /// <remarks>
    /// When you run out of objects in the pool, a new object will be allocated
    /// upon request. So the pool is sort of dynamic, you can add more objects
    /// to it even after the pool has been initialized.
    /// </remarks>
    /// <typeparam name="T">A new instance of this type will be created and added to the pool upon request.</typeparam>
    public class ObjectPool<T> where T : new()
    {
        private Stack<T> stack;


        /// <summary>
        /// Constructs a pool of objects.
        /// </summary>
        public ObjectPool()
        {
            stack = new Stack<T>();
        }

        /// <summary>
        /// Constructs a pool of objects initializing the pool with the specified capacity.
        /// </summary>
        /// <param name="size">The starting capacity of the pool.</param>
        public ObjectPool(int size)
        {
            // Example: a size of 3 preallocates three instances; a fourth Retrieve with nothing
            // recycled creates a new one.
            stack = new Stack<T>(size);

            for (int i = 0; i < size; i++)
                stack.Push(new T());
        }

        /// <summary>
        /// Retrieves an object from the pool.
        /// </summary>
        /// <returns>An object from the pool.</returns>
        public T Retrieve()
        {
            if (stack.Count > 0)
                return stack.Pop();
            else
                return new T();
        }

        /// <summary>
        /// Returns an object to the pool and makes it available for later use.
        /// </summary>
        /// <param name="item">The object to recycle.</param>
        public void Recycle(T item)
        {
            // Recycling the same item twice puts it in the pool twice, and the stack has no upper
            // size.
            stack.Push(item);
        }
    }
}
