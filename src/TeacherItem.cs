/*
 * Shows one Teacher in the selection list. Refresh stores the teacher, fills the name and student
 * count, starts the icon load through LoadManager and always clears the selection frame.
 * setSelected(true) must therefore come after Refresh.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选老师列表里的一位老师：头像、名字、学员数，选中时显示选中框
/// </summary>
public class TeacherItem : MonoBehaviour
{
    public Image iconImage;
    public Text nameTxt;
    public Text studynumTxt;
    public GameObject selectedGo;

    public Teacher data;

    public void Refresh(Teacher teacher)
    {
        data = teacher;
        nameTxt.text = teacher.teachername;
        studynumTxt.text = teacher.studynum.ToString();
        Singleton<LoadManager>.Instance.LoadImage(teacher.iconUrlStr, iconImage);
        setSelected(false);
    }

    public void setSelected(bool selected)
    {
        selectedGo.SetActive(selected);
    }
}
