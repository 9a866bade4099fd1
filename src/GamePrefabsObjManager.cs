/*
 * Keeps one static GameObject reference shared across the program, null until something assigns
 * it.
 */
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;
using DG.Tweening;
using LitJson;


public class GamePrefabsObjManager
{
    public static GameObject gameObj = null;
}
