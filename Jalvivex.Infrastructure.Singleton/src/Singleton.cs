using System;

namespace Jalvivex.Infrastructure.Singleton
{
    /// <summary>
    /// One lazily created, thread-safe instance per T, read through Instance.
    /// </summary>
    public abstract class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new Lazy<T>(() => new T(), true);

        public static T Instance => _instance.Value;
    }
}
