/*
 * Declares a no-argument callback type and a serializable struct that holds an id and a name with
 * a resource type and data.
 */
using DG.Tweening;
using System;
using UnityEngine;
using WorldDefine;
using LitJson;


delegate void DispatchMainCallback();//调用主线程回调



namespace BIT
{
    #region 打谱格式
    /// <summary>
    /// Serializable lets Unity and .NET serializers store this struct's public fields.
    /// </summary>
    [Serializable]
    public struct ResourceSample
    {
        public int id;
        public string name;//角色名字
        public ResourceType type;//角色类型
        public SampleData data;//数据  
    }
    #endregion
}
