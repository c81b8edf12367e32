using System;
using R2API;
using UnityEngine;

namespace KayokoBandit
{
    public static class Helpers
    {
        private static GameObject prefabHolder;
        /// <summary>
        /// Clones are parked under one inactive holder kept across scene loads, so they stay
        /// inactive in the hierarchy and their own Awake methods do not run there. The holder is
        /// recreated if it has been destroyed.
        /// </summary>
        public static GameObject ClonePrefab(this GameObject gameObject)
        {
            if (!prefabHolder)
            {
                prefabHolder = new GameObject("PrefabHolder");
                prefabHolder.SetActive(false);
                UnityEngine.Object.DontDestroyOnLoad(prefabHolder);
            }
            var prefab = UnityEngine.Object.Instantiate(gameObject, prefabHolder.transform);
            // Instances later made from this clone get "(Clone)" appended by Instantiate, and
            // RemoveClone trims it once they become active; a clone of a clone keeps its one.
            prefab.WithTryComponent<RemoveClone>();
            // The clone's own name is restored here because RemoveClone.Awake does not run while
            // it sits under the inactive holder.
            prefab.name = gameObject.name;
            return prefab;
        }

        /// <summary>
        /// Returns the child and also writes it to child, so the lookup can stay inside a larger
        /// expression.
        /// </summary>
        public static Transform GetChild(this Transform transform, int index, out Transform child) => child = transform.GetChild(index);

        /// <summary>
        /// Adds component to gameObject and sets properties accordingly.
        /// </summary>
        /// <typeparam name="T">Component type</typeparam>
        /// <param name="gameObject">Object to add component to</param>
        /// <param name="modifier">Method which sets component properties.</param>
        /// <returns>GameObject to continue chaining with other methods</returns>
        public static GameObject WithComponent<T>(this GameObject gameObject, Action<T> modifier = null) where T : Component
        {
            T component = gameObject.AddComponent<T>();
            modifier?.Invoke(component);
            return gameObject;
        }

        /// <summary>
        /// Checks if component exists.
        /// If it doesn't, it adds it and calls <see cref="Action"/> modifier.
        /// </summary>
        /// <typeparam name="T">Component type</typeparam>
        /// <param name="gameObject">Object to check</param>
        /// <param name="modifier">Method which sets component properties if missing.</param>
        /// <returns>GameObject to continue chaining with other methods</returns>
        public static GameObject WithTryComponent<T>(this GameObject gameObject, Action<T> modifier = null) where T : Component
        {
            // A null or destroyed object is returned as is, and an existing component is left
            // unmodified.
            if (gameObject && !gameObject.GetComponent<T>())
            {
                T component = gameObject.AddComponent<T>();
                modifier?.Invoke(component);
            }
            return gameObject;
        }

        /// <summary>
        /// The ThrowIf helpers return the checked value on success. The index is carried on the
        /// ElementException to identify the failing element.
        /// </summary>
        public static T ThrowIfEquals<T>(int index, string message, T value, T expected) where T : Enum =>
            value.Equals(expected) ? throw new ElementException(index, message) : value;

        /// <summary>
        /// A null array, or an elementIndex at or beyond its length, throws.
        /// </summary>
        public static T ThrowIfOutOfBounds<T>(int index, string message, T[] array, int elementIndex) where T : class =>
            array != null && array.Length > elementIndex ? array[elementIndex] : throw new ElementException(index, message);

        public static T ThrowIfNull<T>(int index, string message, T value) where T : class =>
            value != null ? value : throw new ElementException(index, message);

        /// <summary>
        /// Any exception from action is rewrapped as a FieldException with the original as the
        /// inner exception. A null action does nothing.
        /// </summary>
        public static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception e)
            {
                throw new FieldException(message, e);
            }
        }

    }

    public class RemoveClone : MonoBehaviour
    {
        public void Awake()
        {
            var name = base.name;
            // Seven is the length of "(Clone)". "Body(Clone)" has length 11, giving index 4 and
            // "Body". Names shorter than seven characters make Substring throw.
            int index = name.Length - 7;
            base.name = name.Substring(0, index);
        }
    }

    public class FieldException : Exception
    {
        public FieldException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ElementException : Exception
    {
        public int Index { get; }
        public ElementException(int index, string message) : base(message)
        {
            Index = index;
        }
    }
}
