// Stand-in for the FullSerializer library: custom converters and the attribute that names one for a type.
using System;

namespace FullSerializer
{
    public abstract class fsConverter
    {
        public abstract bool CanProcess(Type type);
        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);
        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

        public virtual object CreateInstance(fsData data, Type storageType)
        {
            return fsSerializer.CreateObject(storageType);
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public sealed class fsObjectAttribute : Attribute
    {
        public Type Converter;
    }
}
