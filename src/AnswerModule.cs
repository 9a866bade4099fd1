/*
 * Bridges C# to a global Lua table named AnswerModule. Init and Close look up that table and its
 * Init or Close function in the LuaManager environment on first use and cache them for later
 * calls. Init hands Lua the parent transform, the JSON and two C# delegates. When Lua invokes
 * those delegates, the answer JSON is forwarded to onAnswerOverCall and the end signal to
 * onEndCallback.
 */
using System;
using XLua;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class AnswerModule: Singleton<AnswerModule> {

	[LuaCallCSharp(GenFlag.No)]
	[CSharpCallLua]
	public delegate void OnAnswerOverDel(string answerJson);

	private LuaTable answerModuleTablel = null;
	private LuaFunction _luaClose = null;

	//丢出去的结束事件
	public Action onEndCallback;
	private Action _onCloseCallback;

	//作业结束的回调
	public OnAnswerOverDel onAnswerOverCall;
	private OnAnswerOverDel _onAnswerOverCall;

	private LuaFunction _luaInit = null;
	#region Control & Display

	private void OnAnswerOver (string answerJson) {
		if (onAnswerOverCall != null) {
			onAnswerOverCall (answerJson);
		}
	}

	private void OnASClose () {
		if (onEndCallback != null) {
			onEndCallback ();
		}
	}

	public void Init (Transform parent,string json) {
		// Lua gets these private wrappers, which read the public fields at call time, so callbacks
		// assigned or changed after Init are still reached.
		if (_onAnswerOverCall == null) {
			_onAnswerOverCall = OnAnswerOver;
		}

		if (_onCloseCallback == null) {
			_onCloseCallback = OnASClose;
		}

		if (answerModuleTablel == null) {
			LuaEnv luaenv = UnitySingleton<LuaManager>.Instance.GetLuaEnv ();
			answerModuleTablel = luaenv.Global.Get<LuaTable> ("AnswerModule");
		}

		if (_luaInit == null) {
			_luaInit = answerModuleTablel.Get<LuaFunction> ("Init");
		}

		_luaInit.Call(parent, json, _onAnswerOverCall, _onCloseCallback);
	}

	// 关闭作业
	public void Close () {
		// The lookup is repeated here so Close works even if Init never ran.
		if (answerModuleTablel == null) {
			LuaEnv luaenv = UnitySingleton<LuaManager>.Instance.GetLuaEnv ();
			answerModuleTablel = luaenv.Global.Get<LuaTable> ("AnswerModule");
		}

		if (_luaClose == null) {
			_luaClose = answerModuleTablel.Get<LuaFunction> ("Close");
		}

		_luaClose.Call ();
	}

	#endregion

}
