// Stand-in for xLua's object translator: converts values between C# and MoonSharp, makes delegates of Lua functions, and gives Lua xLua's `CS` and `typeof`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Platforms;

namespace XLua
{
    internal static class LuaInterop
    {
        static bool ready;
        static Script lastScript;

        internal static void Setup()
        {
            if (ready) return;
            ready = true;
            // MoonSharp takes the UnityEngine namespace for Unity: it prints a failed look for Unity's asset loader
            // (hidden here) and limits io/os, which xLua's Lua has in full
            TextWriter output = Console.Out;
            Console.SetOut(TextWriter.Null);
            try { Script.GlobalOptions.Platform = new StandardPlatformAccessor(); } finally { Console.SetOut(output); }
            UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;
            CustomConvertersCollection c = Script.GlobalOptions.CustomConverters;
            c.SetClrToScriptCustomConversion(typeof(LuaTable), (s, o) => DynValue.NewTable(((LuaTable)o).table));
            c.SetClrToScriptCustomConversion(typeof(LuaFunction), (s, o) => ((LuaFunction)o).function);
            c.SetScriptToClrCustomConversion(DataType.Table, typeof(LuaTable), v => new LuaTable(v.Table));
            c.SetScriptToClrCustomConversion(DataType.Function, typeof(LuaFunction), v => new LuaFunction(v.Function.OwnerScript, v));
            // A C# function coming back from Lua is bound to the script of the most recently
            // created LuaEnv, not the one it came from, unlike xLua, where each function stays
            // with its own env.
            c.SetScriptToClrCustomConversion(DataType.ClrFunction, typeof(LuaFunction), v => new LuaFunction(lastScript, v));
            // a Lua function given to C# where a delegate is expected (xLua's [CSharpCallLua]): every delegate type that
            // the engine's and the app's members take or hold
            foreach (Type d in DelegateTypes())
                c.SetScriptToClrCustomConversion(DataType.Function, d, v => MakeDelegate(d, new LuaFunction(v.Function.OwnerScript, v)));
        }

        static IEnumerable<Type> DelegateTypes()
        {
            var found = new HashSet<Type>();
            try { Assembly.Load("Guitar"); } catch (Exception) { }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Guitar" || a == typeof(LuaEnv).Assembly);
            foreach (Type t in assemblies.SelectMany(Types))
            {
                found.Add(t);
                if (t.ContainsGenericParameters) continue;
                const BindingFlags all = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
                foreach (MethodInfo m in t.GetMethods(all)) foreach (ParameterInfo p in m.GetParameters()) found.Add(p.ParameterType);
                foreach (PropertyInfo p in t.GetProperties(all)) found.Add(p.PropertyType);
                foreach (FieldInfo f in t.GetFields(all)) found.Add(f.FieldType);
            }
            return found.Where(t => typeof(Delegate).IsAssignableFrom(t) && t != typeof(Delegate) && t != typeof(MulticastDelegate) && !t.ContainsGenericParameters);
        }

        static Type[] Types(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        internal static void AddGlobals(Script script)
        {
            lastScript = script;
            script.Globals["typeof"] = (Func<DynValue, Type>)TypeOf;
            script.Globals["__xlua_type"] = (Func<string, DynValue>)(name =>
            {
                Type t = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(x => x != null);
                return t == null ? DynValue.Nil : UserData.CreateStatic(t);
            });
            // CS.UnityEngine.GameObject: namespaces are tables made on first use; a type is a table over its static userdata
            // that also constructs when called, as in xLua: CS.UnityEngine.Vector3(1, 2, 3)
            script.DoString(@"
local function class(t)
  return setmetatable({ __static = t }, { __index = t, __newindex = t, __call = function(_, ...) return t.__new(...) end })
end
local function space(path)
  return setmetatable({}, { __index = function(t, k)
    local full = path == '' and k or path .. '.' .. k
    local ud = __xlua_type(full)
    local v = ud and class(ud) or space(full)
    rawset(t, k, v)
    return v
  end })
end
CS = space('')", null, "xlua-init");
        }

        static Type TypeOf(DynValue v)
        {
            if (v.Type == DataType.Table) v = v.Table.RawGet("__static") ?? DynValue.Nil;
            return v.Type == DataType.UserData ? v.UserData.Object?.GetType() ?? v.UserData.Descriptor.Type : null;
        }

        internal static DynValue ToLua(Script script, object value)
        {
            return value is DynValue d ? d : DynValue.FromObject(script, value);
        }

        internal static object FromLua(Script script, DynValue v, Type type)
        {
            if (v == null || v.IsNil()) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(object)) return Plain(script, v);
            if (type == typeof(LuaTable)) return v.Type == DataType.Table ? new LuaTable(v.Table) : null;
            if (type == typeof(LuaFunction)) return v.Type == DataType.Function || v.Type == DataType.ClrFunction ? new LuaFunction(script, v) : null;
            if (typeof(Delegate).IsAssignableFrom(type) && (v.Type == DataType.Function || v.Type == DataType.ClrFunction)) return MakeDelegate(type, new LuaFunction(script, v));
            return v.ToObject(type);
        }

        // a Lua value as xLua hands it to `object`: integral numbers as long, others as double; tables and functions wrapped
        static object Plain(Script script, DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Boolean: return v.Boolean;
                case DataType.Number:
                    double n = v.Number;
                    return Math.Floor(n) == n && Math.Abs(n) < 9e18 ? (object)(long)n : n;
                case DataType.String: return v.String;
                case DataType.Table: return new LuaTable(v.Table);
                case DataType.Function: case DataType.ClrFunction: return new LuaFunction(script, v);
                case DataType.UserData: return v.UserData.Object ?? v.UserData.Descriptor.Type;
                case DataType.Tuple: return v.Tuple.Length > 0 ? Plain(script, v.Tuple[0]) : null;
                default: return v.ToObject();
            }
        }

        internal static object[] Results(Script script, DynValue result)
        {
            if (result == null || result.Type == DataType.Void) return new object[0];
            DynValue[] values = result.Type == DataType.Tuple ? result.Tuple : new[] { result };
            return values.Select(x => Plain(script, x)).ToArray();
        }

        internal static string Text(byte[] bytes)
        {
            string s = Encoding.UTF8.GetString(bytes);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        static readonly MethodInfo invokeAs = typeof(LuaFunction).GetMethod("InvokeAs", BindingFlags.Instance | BindingFlags.NonPublic);

        // (a, b) => (R)fn.InvokeAs(new object[] { a, b }, typeof(R)); a trailing `params object[]` is spread into the Lua arguments
        internal static Delegate MakeDelegate(Type delegateType, LuaFunction fn)
        {
            MethodInfo invoke = delegateType.GetMethod("Invoke");
            ParameterInfo[] pars = invoke.GetParameters();
            ParameterExpression[] ps = pars.Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            Expression args = Expression.NewArrayInit(typeof(object), ps.Select(p => Expression.Convert(p, typeof(object))));
            if (pars.Length > 0 && pars[pars.Length - 1].IsDefined(typeof(ParamArrayAttribute)) && pars[pars.Length - 1].ParameterType == typeof(object[]))
                args = Expression.Call(typeof(LuaInterop).GetMethod(nameof(Spread), BindingFlags.Static | BindingFlags.NonPublic), args);
            Expression call = Expression.Call(Expression.Constant(fn), invokeAs, args, Expression.Constant(invoke.ReturnType, typeof(Type)));
            Expression body = invoke.ReturnType == typeof(void) ? call : Expression.Convert(call, invoke.ReturnType);
            return Expression.Lambda(delegateType, body, ps).Compile();
        }

        static object[] Spread(object[] args)
        {
            object[] rest = args[args.Length - 1] as object[] ?? new object[0];
            return args.Take(args.Length - 1).Concat(rest).ToArray();
        }
    }
}
