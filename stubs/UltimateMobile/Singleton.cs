// Stand-in for Stan's Assets SA.Common.Pattern.Singleton: one instance per world, dropped on Host.WorldReset.
using UnityEngine;

namespace SA.Common.Pattern
{
    /// <summary>
    /// Here this is a plain class instance, while in the library it is a MonoBehaviour on a
    /// GameObject.
    /// </summary>
    public abstract class Singleton<T> where T : class, new()
    {
        static T instance;
        static Singleton() { Host.WorldReset += () => instance = null; }
        public static T Instance => instance ??= new T();
    }
}
