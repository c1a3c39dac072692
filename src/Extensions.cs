using System;

namespace Extensions
{
    /// <summary>
    /// Casts a value to the type a delegate takes and calls the delegate with it.
    /// </summary>
    public static class ObjectExtensions
    {
        public static void AsExt<TSource, TTarget>(this TSource source, Action<TTarget> action)
        {
            action((TTarget)(object)source);
        }

        public static TResult AsExt<TSource, TTarget, TResult>(this TSource source, Func<TTarget, TResult> func)
        {
            return func((TTarget)(object)source);
        }
    }
}
