/*
 * Binds a Lua table to a Unity GameObject so that the object's lifecycle events and UI events are
 * forwarded to functions in that table. Init must be called first: it fetches the Lua hooks,
 * stores references back into the table, and runs Lua Awake and OnEnable at once. Unity's own
 * Start, Update, LateUpdate, OnGUI, OnDisable and OnDestroy then forward to the cached hooks. UI
 * handlers are registered per object name, and OnDestroy disposes them along with the table.
 */
using System.Collections.Generic;
using UnityEngine;
using XLua;
using UnityEngine.UI;

/*
    所有基类为LuaMonobehaviour的的脚本，Awake时候初始化table，后续生命周期函数都是调用table的函数
*/

[LuaCallCSharp(GenFlag.No)]
public class LuaBehaviour : MonoBehaviour
{
    /// <summary>
    /// Shape of every Lua lifecycle hook; the only argument passed is this component's gameObject.
    /// </summary>
    [CSharpCallLua]
	public delegate void callBack(GameObject go);

	private LuaEnv mLuaEnv;
    private LuaTable mLuaTable;

    private callBack luaAwake;
    private callBack luaStart;
    private callBack luaUpdate;
    private callBack luaOnDestroy;
    private callBack luaFixedUpdate;
    private callBack luaLateUpdate;
    private callBack luaOnEnable;
    private callBack luaOnDisable;
    private callBack luaOnGUI;
    /// <summary>
    /// Global Lua function fetched in Start and called from Update every fifth frame.
    /// </summary>
    private LuaFunction CheckCoroutine;
   
    /// <summary>
    /// Handlers keyed by GameObject name, so two objects with the same name share one slot; the
    /// stored function is disposed on removal or destruction.
    /// </summary>
    private Dictionary<string, LuaFunction> mButtonCallbacks = new Dictionary<string, LuaFunction>();
    private bool mIsStarted = false;
    /// <summary>
    /// False means Unity re-enabled the object and the Lua OnEnable call is still owed; Update pays
    /// it.
    /// </summary>
    private bool isCreated = true;
  
    /// <summary>
    /// Nulling after Dispose makes a repeated release a no-op.
    /// </summary>
    private void SafeRelease(ref LuaFunction func)
    {
        if (func != null)
        {
            func.Dispose();
            func = null;
        }
    }

    public void DontDestroyOnLoadThis()
    {
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Added UI listeners are never detached, so they call this first; after RemoveClick, or after
    /// a different function takes the name, the old listener does nothing.
    /// </summary>
    private bool IsBound(GameObject go, LuaFunction func)
    {
        LuaFunction bound;
        return mButtonCallbacks.TryGetValue(go.name, out bound) && bound == func;
    }

    private void SafeRelease(ref LuaTable table)
    {
        if (table != null)
        {
            table.Dispose();
            table = null;
        }
    }

    /// <summary>
    /// Init sets mLuaEnv even when given a null table, so a failed Init still reads as invalid
    /// here.
    /// </summary>
    private bool CheckValid()
    {
        if (mLuaEnv == null)
        {
            return false;
        }
        if (mLuaTable == null)
        {
            return false;
        }
        return true;
    }
    
    public void Init(LuaTable tb)
    {
        mLuaEnv = UnitySingleton<LuaManager>.Instance.GetLuaEnv();

        mLuaTable = tb;

        if (mLuaTable == null)
        {
            Debug.LogWarning("mLuaTable is null:"+name);
            return;
        }

        // Lets Lua code reach its host object, transform and this component through its own table.
        mLuaTable["gameObject"] = gameObject;
        mLuaTable["transform"] = transform;
        mLuaTable["luabehaviour"] = this;
        // OnEnable 后才会调 Start
        mLuaTable.Get("Awake", out luaAwake);
        mLuaTable.Get("Start", out luaStart);
        mLuaTable.Get("Update", out luaUpdate);

        mLuaTable.Get("OnDisable", out luaOnDisable);
        mLuaTable.Get("OnEnable", out luaOnEnable);
        mLuaTable.Get("OnDestroy", out luaOnDestroy);
        mLuaTable.Get("LateUpdate", out luaLateUpdate);
        
        mLuaTable.Get("OnGUI", out luaOnGUI);
        // Awake and OnEnable run synchronously inside Init; Start waits for Unity's Start.
        if (luaAwake != null)
        {
            luaAwake(gameObject);
        }
        /// oneable 必须在 start之前
        if (luaOnEnable != null)
        {
            // Unity's OnEnable runs when the component is added, before Init, and clears this
            // flag; setting it here stops Update from calling Lua OnEnable a second time.
            isCreated = true;
            luaOnEnable(gameObject);
        }
       
    }

    // 被禁用的物体启用时候调用 OnEnable
    private void OnEnable()
    {
        // Only clears the flag; the Lua call is deferred to the next Update.
        isCreated = false;
    }

    private void Start()
    {
        if (luaStart != null)
        {
            luaStart(gameObject);
        }
        mIsStarted = true;
        CheckCoroutine = mLuaEnv.Global.Get<LuaFunction>("CheckCoroutine");
    }

    // Update LateUpdate 被禁用时候不会被调用
    private void Update()
    {
        if (luaOnEnable != null&& !isCreated)
        {
            luaOnEnable(gameObject);
            isCreated = true;
        }
        // With frameCount 5, 10, 15… the remainder is 0, so CheckCoroutine runs once per five
        // frames.
        if (Time.frameCount % 5 == 0)
        {
            CheckCoroutine.Call();
        }
        if (luaUpdate != null)
        {
            luaUpdate(gameObject);
        }
    }

    private void LateUpdate()
    {
        if (luaLateUpdate != null)
        {
            luaLateUpdate(gameObject);
        }
    }

    private void OnGUI()
    {
        if (luaOnGUI != null)
        {
            luaOnGUI(gameObject);
        }
    }

    private void OnDisable()
    {
        if (luaOnDisable != null)
        {
            luaOnDisable(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Lua OnDestroy runs first, while its table and handlers are still alive, and only then is
        // everything released.
        if (luaOnDestroy != null)
        {
            luaOnDestroy(gameObject);
        }
        ClearClick();
        luaAwake = null;
        luaStart = null;
        luaUpdate = null;
        luaOnDestroy = null;
        luaFixedUpdate = null;
        luaLateUpdate = null;
        luaOnEnable = null;
        luaOnDisable = null;
        luaOnGUI = null;
        SafeRelease(ref CheckCoroutine);
        SafeRelease(ref mLuaTable);
    }

    #region UnityUI----Lua 脚本添加按钮事件
    /// <summary>
    /// type picks the component and event: Toggle passes the bool, Slider and Scrollbar the float,
    /// ScrollRect only the Vector2 without go, Button only go.
    /// </summary>
    public void AddClick(GameObject go, LuaFunction luafunc,string type = "Button")
    {
        if (!CheckValid())
        {
            return;
        }

        if (go == null || luafunc == null)
        {
            return ;
        }
        
        // A second AddClick for a name already registered is ignored, even with a new function.
        if (!mButtonCallbacks.ContainsKey(go.name))
        {
            mButtonCallbacks.Add(go.name, luafunc);

            switch (type)
            {
                case "Toggle":
                    go.GetComponent<Toggle>().onValueChanged.AddListener((b) =>
                    {
                        if (IsBound(go, luafunc)) luafunc.Call(go, b);
                    });
                    break;
                case "Slider":
                    go.GetComponent<Slider>().onValueChanged.AddListener((f) =>
                    {
                        if (IsBound(go, luafunc)) luafunc.Call(go, f);
                    });
                    break;
                case "Scrollbar":
                    go.GetComponent<Scrollbar>().onValueChanged.AddListener((f) =>
                    {
                        if (IsBound(go, luafunc)) luafunc.Call(go, f);
                    });
                    break;
                case "ScrollRect":
                    go.GetComponent<ScrollRect>().onValueChanged.AddListener((v) =>
                    {
                        if (IsBound(go, luafunc)) luafunc.Call(v);
                    });
                    break;
                case "Button":
                    go.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        if (IsBound(go, luafunc)) luafunc.Call(go);
                    });
                    break;
                default:
                    Debug.Log("类型错误");
                    break;
            }
           
        }
    }

    public void RemoveClick(GameObject go)
    {
        if (!CheckValid())
        {
            return;
        }
        if (go == null)
        {
            return;
        }
        LuaFunction luafunc = null;
        // The Unity listener stays attached; removing the entry makes its IsBound check fail, so
        // later events are dropped.
        if ( mButtonCallbacks.TryGetValue(go.name, out luafunc))
        {
            luafunc.Dispose();
            luafunc = null;
            mButtonCallbacks.Remove(go.name);
        }
    }

    public void ClearClick()
    {
        foreach (KeyValuePair<string, LuaFunction> de in mButtonCallbacks)
        {
            if (de.Value != null)
            {
                de.Value.Dispose();
            }
        }
        mButtonCallbacks.Clear();
    }
    #endregion
}
