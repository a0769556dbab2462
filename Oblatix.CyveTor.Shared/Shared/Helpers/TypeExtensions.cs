/*
 * True only when T is an interface the given type can be assigned to.
 */
using System;

namespace Oblatix.CyveTor.Shared.Helpers
{
    public static class TypeExtensions
    {
        public static bool ImplementsInterface<T>(this Type type)
        {
            return typeof(T).IsInterface && typeof(T).IsAssignableFrom(type);
        }
    }
}
