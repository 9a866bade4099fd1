/*
 * Keeps the Lua table given to Init and binds its SetOnBackSceneCall function to a C# delegate.
 */
using UnityEngine;
using XLua;
public class CouponManager : Singleton<CouponManager>
{
    [CSharpCallLua]
    public delegate void LuaFunctionDel(params object[] param);

    [CSharpCallLua]
    public delegate bool LuaFunctionDel2();

    public LuaFunctionDel SetOnBackSceneCall = null;
    LuaTable _CouponManagerTable;

    public void Init(LuaTable tb)
    {
        // With a null table nothing is assigned, so SetOnBackSceneCall stays null.
        if (tb != null)
        {
            _CouponManagerTable = tb;
            // xLua can convert the Lua function only because the delegate type carries
            // CSharpCallLua.
            _CouponManagerTable.Get("SetOnBackSceneCall", out SetOnBackSceneCall);
        }
    }

    void Update()
    {

    }
}
