using System;

namespace Garberex.Utility
{
    /// <summary>
    /// シングルトンクラス
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        /// <summary>
        /// Instance@Singleton
        /// </summary>
        public static readonly T Instance = Activator.CreateInstance<T>();
    }
}
