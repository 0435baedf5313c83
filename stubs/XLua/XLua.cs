// A small replacement for xLua (XLua), not xLua itself: only the members that LuaManager calls,
// handing the real work to KeraLua (Lua 5.4).
using System;
using System.Collections.Generic;
using KeraLua;

namespace XLua
{
    public static class LuaDLL
    {
        public delegate int lua_CSFunction(IntPtr L);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }

    public class LuaEnv
    {
        // require(name) finds the opener in package.preload; the opener answers true and its
        // results, or false and a message that is raised here as a Lua error.
        const string BUILDIN = "local name, opener = ... package.preload[name] = function(...) "
            + "local r = table.pack(opener(...)) if not r[1] then error(r[2], 0) end return table.unpack(r, 2, r.n) end";

        Lua _mL = new Lua();
        // Kept so that the collector does not free what Lua still calls.
        List<LuaFunction> _mOpeners = new List<LuaFunction>();

        // Throws with Lua's message on a syntax or run error.
        public void DoString(string chunk, string chunkName = "chunk", object env = null)
        {
            if (_mL.LoadString(chunk, chunkName) != LuaStatus.OK || _mL.PCall(0, 0, 0) != LuaStatus.OK)
            {
                string message = _mL.ToString(-1);
                _mL.Pop(1);
                throw new Exception(message);
            }
        }

        public void AddBuildin(string name, LuaDLL.lua_CSFunction initer)
        {
            // A managed exception must not cross Lua's native frames.
            LuaFunction opener = L =>
            {
                Lua l = Lua.FromIntPtr(L);
                int top = l.GetTop();
                try
                {
                    int n = initer(L);
                    l.PushBoolean(true);
                    l.Insert(-n - 1);
                    return n + 1;
                }
                catch (Exception e)
                {
                    l.SetTop(top);
                    l.PushBoolean(false);
                    l.PushString(e.Message);
                    return 2;
                }
            };
            _mOpeners.Add(opener);
            _mL.LoadString(BUILDIN, "buildin");
            _mL.PushString(name);
            _mL.PushCFunction(opener);
            _mL.Call(2, 0);
        }
    }
}
