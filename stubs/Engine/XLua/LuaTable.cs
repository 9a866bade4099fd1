// Stand-in for xLua's LuaBase, LuaTable and LuaFunction: handles on MoonSharp tables and functions.
using System;
using MoonSharp.Interpreter;

namespace XLua
{
    public abstract class LuaBase : IDisposable
    {
        /// <summary>
        /// Nothing is released here in this stub, unlike xLua, where disposing frees the reference
        /// the handle holds in the Lua registry.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class LuaTable : LuaBase
    {
        internal readonly Table table;

        internal LuaTable(Table table) { this.table = table; }

        // xLua's (reference, env) constructor; the app uses it to make a fresh table to fill and pass on
        public LuaTable(int reference, LuaEnv luaenv) { table = new Table(luaenv.script); }

        public T Get<T>(string key) { return (T)LuaInterop.FromLua(table.OwnerScript, table.Get(key), typeof(T)); }

        public void Get<TKey, TValue>(TKey key, out TValue value)
        {
            value = (TValue)LuaInterop.FromLua(table.OwnerScript, table.Get(LuaInterop.ToLua(table.OwnerScript, key)), typeof(TValue));
        }

        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            table.Set(LuaInterop.ToLua(table.OwnerScript, key), LuaInterop.ToLua(table.OwnerScript, value));
        }

        public object this[object key]
        {
            get { return LuaInterop.FromLua(table.OwnerScript, table.Get(LuaInterop.ToLua(table.OwnerScript, key)), typeof(object)); }
            set { table.Set(LuaInterop.ToLua(table.OwnerScript, key), LuaInterop.ToLua(table.OwnerScript, value)); }
        }

        public int Length { get { return table.Length; } }

        /// <summary>
        /// The number after "table :" is the MoonSharp table's hash code in this stub, unlike xLua,
        /// which prints the registry reference.
        /// </summary>
        public override string ToString() { return "table :" + table.GetHashCode(); }
    }

    public class LuaFunction : LuaBase
    {
        readonly Script script;
        internal readonly DynValue function;

        internal LuaFunction(Script script, DynValue function) { this.script = script; this.function = function; }

        public object[] Call(params object[] args) { return LuaInterop.Results(script, Invoke(args)); }

        internal DynValue Invoke(object[] args)
        {
            args = args ?? new object[0];
            var values = new DynValue[args.Length];
            for (int i = 0; i < args.Length; i++) values[i] = LuaInterop.ToLua(script, args[i]);
            return script.Call(function, values);
        }

        // body of the delegates made from this function: first result converted to the delegate's return type
        internal object InvokeAs(object[] args, Type returnType)
        {
            DynValue result = Invoke(args);
            if (result.Type == DataType.Tuple) result = result.Tuple.Length > 0 ? result.Tuple[0] : DynValue.Nil;
            return returnType == typeof(void) ? null : LuaInterop.FromLua(script, result, returnType);
        }
    }
}
