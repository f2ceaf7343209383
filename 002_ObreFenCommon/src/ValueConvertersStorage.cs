/*
 * Hands out, per value type, the BitConverterEx pair that reads the value from a ByteBuffer and
 * turns it back into bytes. Each pair is built once and kept.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace ObreFen.Common
{
    public class ValueConvertersStorage
    {
        private readonly ConcurrentDictionary<Type, Delegate> _toValue = new ConcurrentDictionary<Type, Delegate>();
        private readonly ConcurrentDictionary<Type, Delegate> _toBytes = new ConcurrentDictionary<Type, Delegate>();

        public static ValueConvertersStorage Instance { get; } = new ValueConvertersStorage();

        public Func<ByteBuffer, T> GetConverterToValue<T>()
        {
            return (Func<ByteBuffer, T>)_toValue.GetOrAdd(typeof(T), t => Find(t, typeof(ByteBuffer)).CreateDelegate(typeof(Func<ByteBuffer, T>)));
        }

        public Func<T, byte[]> GetConverterToBytes<T>()
        {
            return (Func<T, byte[]>)_toBytes.GetOrAdd(typeof(T), t => Find(typeof(byte[]), t).CreateDelegate(typeof(Func<T, byte[]>)));
        }

        private static System.Reflection.MethodInfo Find(Type returnType, Type parameterType)
        {
            return typeof(BitConverterEx).GetMethods().FirstOrDefault(x => x.ReturnType == returnType && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType == parameterType)
                ?? throw new ArgumentException($"No converter for {returnType.Name}({parameterType.Name})");
        }
    }
}
