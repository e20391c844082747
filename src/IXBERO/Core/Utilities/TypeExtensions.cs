/*
 * Extension returning a type's TypeInfo through Type.GetTypeInfo.
 */
namespace IXBERO.Core.Utilities
{
    using System;
    using System.Reflection;

    public static class TypeExtensions
    {
        public static TypeInfo GetCompatibleTypeInfo(this Type type)
        {
            return type.GetTypeInfo();
        }
    }
}
