namespace Handbook.Content
{
    using System;
    using Object = UnityEngine.Object;
    using UnityEngine;

    /// <summary>
    ///   <para>A selection of extension methods used in the handbook</para>
    /// </summary>
    public static class HandbookExtensions
    {
        /// <summary>
        ///   <para>Takes the current paging direction and returns the opposite direction</para>
        /// </summary>
        /// <param name="direction">The current page direction</param>
        /// <returns>The opposite direction</returns>
        public static PageDirection OppositeDirection(this PageDirection direction)
        {
            // Every value other than Right, including None, maps to Right.
            return direction == PageDirection.Right ? PageDirection.Left : PageDirection.Right;
        }
        
        /// <summary>
        /// Get a component of the type that has been declared. Logs an error if it cannot be found.
        /// </summary>
        /// <typeparam name="T">The type of the component.</typeparam>
        /// <param name="gameObject">The object to search on.</param>
        /// <returns>The component, or null if it cannot be found.</returns>
        public static T GetRequiredComponent<T>(this GameObject gameObject)
        {
            var component = gameObject.GetComponent<T>();

            // Uses an "is null" check instead of Unity's overloaded ==, so a destroyed component
            // is not caught here. The error is logged and null is still returned.
            if (component is null)
            {
                Debug.LogError(string.Format("Component of type {0} cannot be null", typeof(T)));
            }
            return component;
        }
    }
}
