// Stand-in for Unity's Java bridge (AndroidJavaObject, AndroidJavaClass, AndroidJavaException) and the Android host behind it:
// there is no Java VM on this machine. The host (AndroidHost) keeps what the app asks of it: every call in order and the
// clipboard's text; asked to pay a charge (nativeInfo_payWithCharge) it answers as the host does, by a message to
// PayHelper.OnPayResult on the next frame: unpaid, unless a test's own call (AnswerPaid) made it answer paid.
// Calls and fields that give a value give the type's default, or a Java object where one is asked for (UnityPlayer.currentActivity).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class AndroidHost
    {
        // "method(arg, ...)" for each call, in order
        public static readonly List<string> Calls = new List<string>();
        public static string Clipboard { get; private set; }
        static bool paid;

        /// <summary>A test's own call: the payments asked for from now on answer paid.</summary>
        public static void AnswerPaid() { paid = true; }

        internal static void Reset()
        {
            Calls.Clear();
            Clipboard = null;
            paid = false;
        }

        internal static void Take(string method, object[] args)
        {
            Calls.Add(method + "(" + string.Join(", ", args) + ")");
            if (method == "CopyTextToClipboard") Clipboard = (string)args[0];
            if (method == "nativeInfo_payWithCharge")
                EngineLoop.Post(() => GameObject.Find("PayHelper")?.SendMessage("OnPayResult", paid ? "0" : "未支付"));
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args) { AndroidHost.Take(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { AndroidHost.Take(methodName, args); return Value<T>(); }
        public void CallStatic(string methodName, params object[] args) { AndroidHost.Take(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { AndroidHost.Take(methodName, args); return Value<T>(); }
        public T Get<T>(string fieldName) { return Value<T>(); }
        public void Set<T>(string fieldName, T value) { }
        public T GetStatic<T>(string fieldName) { return Value<T>(); }
        public void SetStatic<T>(string fieldName, T value) { }
        public void Dispose() { }

        static T Value<T>() { return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("java.lang.Object") : default; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public sealed class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }
}
