using System;
using System.Collections.Concurrent;
using System.Reflection.Emit;

namespace CaldaNor
{
    public static class TypeHelper
    {
        /// <summary>
        ///     Gets the size of the given nullable value's type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The obj.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static int SizeOf<T>(Nullable<T> obj) where T : struct
        {
            // Throws when the nullable holds no value, though the result is the size of
            // Nullable<T> itself, not of T.
            if (obj == null) throw new ArgumentNullException("obj");
            return SizeOf(typeof (Nullable<T>));
        }

        /// <summary>
        ///     Gets the size of the given object's runtime type.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">The obj.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static int SizeOf<T>(T obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            return SizeOf(obj.GetType());
        }

        /// <summary>
        ///     Gets the size of the given type.
        /// </summary>
        /// <param name="typeArg">The type arg.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public static int SizeOf(Type typeArg)
        {
            if (typeArg == null) throw new ArgumentNullException("typeArg");
            // The IL sizeof opcode gives a value type's managed size, but only the reference size
            // for reference types. GetOrAdd may run the factory twice under contention; both runs
            // agree.
            return cache.GetOrAdd(typeArg, t =>
            {
                var dynamicMethod = new DynamicMethod("$", typeof(int), Type.EmptyTypes);
                var gen = dynamicMethod.GetILGenerator();
                gen.Emit(OpCodes.Sizeof, t);
                gen.Emit(OpCodes.Ret);
                return ((Func<int>) dynamicMethod.CreateDelegate(typeof (Func<int>)))();
            });
        }

        private static readonly ConcurrentDictionary<Type, int> cache = new ConcurrentDictionary<Type, int>();
    }
}
