/*
 * The first show attaches the option and Cancel listeners once, guarded by listening, so later
 * calls only store the resource type and current index and activate the dialog. An option click
 * hides the dialog and then reports the choice with those stored values, while Cancel only hides
 * it.
 */
using BIT;
using UnityEngine;
using UnityEngine.UI;

// 识别设置对话框：0 老师自己识别，1 学生识别，2 关闭识别；选中后回调 (资源类型, 新选项, 原选项)
public class RecognizeSettingDialog : MonoBehaviour
{
    private static readonly string[] OptionNames = { "MyRecognize", "StudentRecognize", "CloseRecognize" };

    private System.Action<ResourceType, int, int> recognizeCallback;
    private ResourceType curResType;
    private int curIndex;
    private bool listening = false;

    public void setRecognizeCallback(System.Action<ResourceType, int, int> callback)
    {
        recognizeCallback = callback;
    }

    public void show(ResourceType resType, int currentIndex)
    {
        curResType = resType;
        curIndex = currentIndex;
        if (!listening)
        {
            for (int i = 0; i < OptionNames.Length; i++)
            {
                // A fresh copy is needed on each pass because a C# for-loop variable is shared, so
                // lambdas that captured i would all see 3 after the loop.
                int index = i;
                gameObject.getChildByName(OptionNames[i]).GetComponent<Button>().onClick.AddListener(() => onOptionClick(index));
            }
            gameObject.getChildByName("Cancel").GetComponent<Button>().onClick.AddListener(hidden);
            listening = true;
        }
        gameObject.SetActive(true);
    }

    private void onOptionClick(int index)
    {
        hidden();
        if (recognizeCallback != null)
        {
            recognizeCallback(curResType, index, curIndex);
        }
    }

    private void hidden()
    {
        gameObject.SetActive(false);
    }
}
