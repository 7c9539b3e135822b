/*
 * Extension that reports whether a type's interface list, inherited ones included, holds exactly
 * the given interface; an open generic definition never matches a constructed one.
 */
using System;
using System.Reflection;

namespace JsonFx.Json
{
    public static class JsonUtils
    {
        public static bool ImplementsInterface(this Type type, Type ifaceType)
        {
            var typeInterfaces = type.GetInterfaces();
            for (int i = 0; i < typeInterfaces.Length; i++)
            {
                if (typeInterfaces[i] == ifaceType)
                    return true;
            }
            return false;
        }
    }

}
