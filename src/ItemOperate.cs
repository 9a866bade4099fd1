/*
 * Builds and places the operation bar next to a resource item. Create instantiates the prefab from
 * Resources and resolves the three button objects; addToItem reparents the bar under the item,
 * sets its anchors and position, and shows the recognize and play buttons only for matching
 * resource types. findButtons runs in Create, in Awake and in addToItem, but it fills only
 * references that are still null, so objects assigned in the Inspector are kept.
 */
using BIT;
using UnityEngine;

// 录制/编辑时贴在资源界面边上的操作条：删除、识别设置、播放按钮
public class ItemOperate : MonoBehaviour
{
    public GameObject removeObj;
    public GameObject recognizeObj;
    public GameObject playObj;

    public static ItemOperate Create()
    {
        // Awake may already have resolved the buttons during Instantiate, in which case the next
        // call changes nothing.
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/Event/ItemOperate"));
        ItemOperate operate = obj.GetComponent<ItemOperate>();
        operate.findButtons();
        return operate;
    }

    void Awake()
    {
        findButtons();
    }

    private void findButtons()
    {
        if (removeObj == null)
        {
            removeObj = gameObject.getChildByName("Remove");
        }
        if (recognizeObj == null)
        {
            recognizeObj = gameObject.getChildByName("Recognize");
        }
        if (playObj == null)
        {
            playObj = gameObject.getChildByName("Play");
        }
    }

    public GameObject getGameObject()
    {
        return gameObject;
    }

    //把操作条放到资源界面上，按资源类型显示需要的按钮
    public void addToItem(GameObject item, ResourceType type, Vector2 anchorMin, Vector2 anchorMax, Vector2 position)
    {
        findButtons();
        gameObject.setParent(item);
        RectTransform rect = gameObject.GetComponent<RectTransform>();
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.anchoredPosition = position;

        // For example, Stave shows both recognize and play, Video shows only play, Chord shows
        // only recognize, and any other type shows only remove.
        bool canRecognize = type == ResourceType.ResourceType_Chord || type == ResourceType.ResourceType_Tuner
            || type == ResourceType.ResourceType_Stave || type == ResourceType.ResourceType_VideoStaveInternal
            || type == ResourceType.ResourceType_VideoStaveExternal;
        bool canPlay = type == ResourceType.ResourceType_Video || type == ResourceType.ResourceType_Audio
            || type == ResourceType.ResourceType_Metronome || type == ResourceType.ResourceType_Stave;
        removeObj.setVisible(true);
        recognizeObj.setVisible(canRecognize);
        playObj.setVisible(canPlay);
        // The bar is activated here even if it was hidden before.
        gameObject.SetActive(true);
    }
}
