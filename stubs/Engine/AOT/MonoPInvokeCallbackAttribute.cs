// Stand-in for Mono's AOT.MonoPInvokeCallbackAttribute: marks static methods handed to native code as callbacks.
using System;

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public Type DelegateType { get; }
        public MonoPInvokeCallbackAttribute(Type type) { DelegateType = type; }
    }
}
