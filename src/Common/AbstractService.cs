/*
 * Gives each derived type T one shared instance, created on first access to Instance through T's
 * parameterless constructor.
 */
using System;

namespace Singleton
{
    /// <summary>
    /// 单例服务基类：每个服务只有一个共享实例
    /// </summary>
    public abstract class AbstractService<T> where T : class, new()
    {
        /// <summary>
        /// Lazy&lt;T&gt; is thread-safe by default, so concurrent first accesses still create only
        /// one T.
        /// </summary>
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}
