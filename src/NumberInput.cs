/*
 * Runs a numeric spinner built from a child InputField and two buttons, clamps the value to
 * minNumber..maxNumber and reports it through onValueChanged. The buttons only rewrite the text;
 * setting InputField text raises the field's own onValueChanged, so clicked, typed and SetNumber
 * changes all pass through onInputValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;

public class NumberInput : MonoBehaviour
{

    public int minNumber;
    public int maxNumber;
    public int defaultNumber;

    public OnNumerChangeEvent onValueChanged;

    private InputField _input;
    private Button _lessButton;
    private Button _plusButton;

    private int _curNumber;

    [Serializable]
    public class OnNumerChangeEvent : UnityEvent<int>
    { }

    void Awake()
    {
        _input = gameObject.getChildByName("InputField").GetComponent<InputField>();
        _lessButton = gameObject.getChildByName("lessButton").GetComponent<Button>();
        _plusButton = gameObject.getChildByName("plusButton").GetComponent<Button>();

        // Written before the listeners are added, so the default raises no event.
        _input.text = defaultNumber.ToString();
        _input.onValueChanged.AddListener(onInputValueChanged);
        _input.onEndEdit.AddListener(onInputEditEnd);

        _lessButton.onClick.AddListener(onLessButtonClick);
        _plusButton.onClick.AddListener(onPlusButtonClick);
    }

    private void onLessButtonClick()
    {
        int curValue = int.Parse(_input.text);

        // With minNumber 0 and the field at 0, Max(0, -1) keeps 0.
        curValue = Mathf.Max(minNumber, curValue - 1);

        _input.text = curValue.ToString();

    }

    private void onPlusButtonClick()
    {
        int curValue = int.Parse(_input.text);

        curValue = Mathf.Min(maxNumber, curValue + 1);

        _input.text = curValue.ToString();

    }

    private void onInputValueChanged(string value)
    {
        if(value == string.Empty)
        {
            _input.text = minNumber.ToString();
        }
        int curvalue;
        // TryParse fails on a lone minus sign or a number beyond int range; text starting with
        // minus falls to minNumber, anything else to maxNumber. With range 0 to 10, typing 15
        // becomes 10.
        if (!int.TryParse(_input.text, out curvalue))
        {
            curvalue = _input.text.StartsWith("-") ? minNumber : maxNumber;
        }
        if (curvalue > maxNumber)
        {
            curvalue = maxNumber;
        }
        else if (curvalue < minNumber)
        {
            curvalue = minNumber;
        }
        _input.text = curvalue.ToString();

        onValueChanged.Invoke(curvalue);
    }

    private void onInputEditEnd(string value)
    {
        int curValue = int.Parse(_input.text);
        onValueChanged.Invoke(curValue);
    }

    public void SetNumber(int num)
    {
        _input.text = num.ToString();
    }

    public int GetNumer()
    {
        int num = int.Parse(_input.text);
        return num;
    }
}
