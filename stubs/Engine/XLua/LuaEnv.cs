// Stand-in for xLua's LuaEnv: one MoonSharp script whose `require` asks the custom loaders, then streamingAssets/lua/<module>.lua.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Loaders;

namespace XLua
{
    public class LuaEnv : IDisposable
    {
        public delegate byte[] CustomLoader(ref string filepath);

        internal readonly Script script;
        readonly List<CustomLoader> loaders = new List<CustomLoader>();

        public LuaTable Global { get; }

        public LuaEnv()
        {
            LuaInterop.Setup();
            script = new Script(CoreModules.Preset_Complete);
            script.Options.ScriptLoader = new Loader(this);
            script.Options.DebugPrint = s => UnityEngine.Debug.Log("LUA: " + s);
            Global = new LuaTable(script.Globals);
            LuaInterop.AddGlobals(script);
        }

        public object[] DoString(string chunk, string chunkName = "chunk", LuaTable env = null)
        {
            return LuaInterop.Results(script, script.DoString(chunk, env?.table, chunkName));
        }

        public object[] DoString(byte[] chunk, string chunkName = "chunk", LuaTable env = null)
        {
            return DoString(LuaInterop.Text(chunk), chunkName, env);
        }

        public LuaTable NewTable() { return new LuaTable(new Table(script)); }

        public void AddLoader(CustomLoader loader) { loaders.Add(loader); }

        // xLua frees released references here and in GC/FullGc; MoonSharp's objects belong to the .NET collector.
        public void Tick() { }
        public void GC() { }
        public void FullGc() { }

        /// <summary>
        /// Only the custom loaders are cleared in this stub, and the script stays usable
        /// afterwards, unlike xLua, whose Dispose closes the Lua state.
        /// </summary>
        public void Dispose() { loaders.Clear(); }

        // `require "a.b"`: the custom loaders first (they may rename the chunk), then <streamingAssets>/lua/a/b.lua
        sealed class Loader : ScriptLoaderBase
        {
            readonly LuaEnv env;
            readonly Dictionary<string, string> loaded = new Dictionary<string, string>();
            public Loader(LuaEnv env) { this.env = env; }

            public override string ResolveModuleName(string modname, Table globalContext)
            {
                foreach (CustomLoader loader in env.loaders)
                {
                    string path = modname;
                    byte[] bytes = loader(ref path);
                    if (bytes == null) continue;
                    loaded[path] = LuaInterop.Text(bytes);
                    return path;
                }
                string file = Path.Combine(UnityEngine.Application.streamingAssetsPath, "lua", modname.Replace('.', '/') + ".lua");
                return File.Exists(file) ? file : null;
            }

            public override object LoadFile(string file, Table globalContext)
            {
                return loaded.Remove(file, out string text) ? text : File.ReadAllText(file, Encoding.UTF8);
            }

            public override bool ScriptFileExists(string name) { return loaded.ContainsKey(name) || File.Exists(name); }
        }
    }
}
