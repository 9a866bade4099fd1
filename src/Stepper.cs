/*
 * Drives a stepper made of the child objects DecreaseBtn, IncreaseBtn and InputField. setup, init
 * or intWithShowData set the limits. After that, button clicks move the value by stepLength and
 * clamp it, and typed text is parsed as a number or matched against the label list. Every accepted
 * change goes through updateValue, which writes the field text and fires the callback. Rejected
 * input falls back to reset, which redisplays the last value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Stepper : MonoBehaviour
{
	private GameObject decreaseObj;

	private GameObject increaseObj;

	private GameObject inputObj;

	private Button decreaseBtn;

	private Button increaseBtn;

	private InputField timeInput;

	private int minLimit;

	private int maxLimit;

	private int currentValue;

	private string currentStr;

	private int stepLength = 1;

	/// <summary>
	/// Fires only for changes the user makes; setup calls updateValue with needCallback false, so
	/// configuring the stepper does not trigger it.
	/// </summary>
	private CallbackDelegate.StepperCallback valueChangeCallback;

	/// <summary>
	/// When this list is non-empty, values are indices into it and the field shows labels instead
	/// of numbers.
	/// </summary>
	private List<string> showDataList = new List<string>();

	public void setAdjustTimeCallback(CallbackDelegate.StepperCallback callback)
	{
		valueChangeCallback = callback;
	}

	private void Awake()
	{
		decreaseObj = GameObjectPanelExtend.getChildByName(gameObject, "DecreaseBtn");
		increaseObj = GameObjectPanelExtend.getChildByName(gameObject, "IncreaseBtn");
		inputObj = GameObjectPanelExtend.getChildByName(gameObject, "InputField");
		decreaseBtn = decreaseObj.GetComponent<Button>();
		increaseBtn = increaseObj.GetComponent<Button>();
		timeInput = inputObj.GetComponent<InputField>();
	}

	private void Start()
	{
		decreaseBtn.onClick.AddListener(onDecreaseClick);
		increaseBtn.onClick.AddListener(onIncreaseClick);
		timeInput.onEndEdit.AddListener(onInputEnd);
		EventTriggerListener.Get(inputObj).onClick += onInputFieldClick;
	}

	public void setStepLength(int len)
	{
		if (len > 0)
		{
			stepLength = len;
		}
	}

	public int getCurrenValue()
	{
		return currentValue;
	}

	public void init(int min, int max, int current, int stepLen)
	{
		setup(min, max, current);
		setStepLength(stepLen);
	}

	/// <summary>
	/// Appends the labels and sets the limits to 0..count-1 with step 1, so three labels give 0 to
	/// 2. A null or empty array returns before any state changes.
	/// </summary>
	public void intWithShowData(int current, string[] items)
	{
		int num = 0;
		if (items == null || items.Length == 0)
		{
			return;
		}
		num = items.Length;
		for (int i = 0; i < num; i++)
		{
			string text = items[i];
			showDataList.Add(text);
		}
		setup(0, num - 1, current);
		setStepLength(1);
	}

	/// <summary>
	/// Any negative input zeroes all three values. A min at or above max collapses all three to
	/// max, so setup(5, 2, 3) gives 2. Otherwise current is clamped, so setup(1, 10, 20) shows 10.
	/// </summary>
	public void setup(int min, int max, int current)
	{
		minLimit = min;
		maxLimit = max;
		currentValue = current;
		if (min < 0 || current < 0 || max < 0)
		{
			currentValue = 0;
			minLimit = 0;
			maxLimit = 0;
			reset();
			return;
		}
		if (min == max)
		{
			minLimit = max;
			maxLimit = max;
			currentValue = max;
		}
		else if (min > max)
		{
			minLimit = max;
			maxLimit = max;
			currentValue = max;
		}
		else if (currentValue < min)
		{
			currentValue = min;
		}
		else if (currentValue > max)
		{
			currentValue = max;
		}
		updateValue(currentValue, false);
	}

	public void show()
	{
		GameObjectPanelExtend.setVisible(gameObject, true);
	}

	private void onInputFieldClick(GameObject obj, PointerEventData data)
	{
		StopCoroutine("hiddenIEnum");
	}

	private void onInputEnd(string str)
	{
		checkInput(str);
		show();
	}

	private void onDecreaseClick()
	{
		decreaseTime();
	}

	private void onIncreaseClick()
	{
		increaseTime();
	}

	private void reset()
	{
		string text = (currentStr = getShowStr(currentValue));
		timeInput.text = text;
	}

	/// <summary>
	/// Whole-number text is taken as the value itself, which is an index in label mode. Other text
	/// is looked up as a label, so with labels Low, Mid, High, typing either 1 or Mid selects index
	/// 1.
	/// </summary>
	private void checkInput(string str)
	{
		int num = 0;
		if (string.IsNullOrEmpty(str))
		{
			reset();
		}
		else if (int.TryParse(str, out num))
		{
			updateValue(num, true);
		}
		else
		{
			num = getStrIndex(str);
			if (num < 0)
			{
				reset();
			}
			else
			{
				updateValue(num, true);
			}
		}
	}

	private void updateValue(int value, bool needCallback)
	{
		if (value >= minLimit && value <= maxLimit)
		{
			currentValue = value;
			string text = (currentStr = getShowStr(value));
			timeInput.text = text;
			if (needCallback && valueChangeCallback != null)
			{
				valueChangeCallback(currentValue);
			}
		}
		else
		{
			reset();
		}
	}

	private int getStrIndex(string str)
	{
		int result = -1;
		if (string.IsNullOrEmpty(str) || showDataList == null || showDataList.Count == 0)
		{
			return -1;
		}
		if (showDataList.Contains(str))
		{
			// Returns the index of the first exact, case-sensitive match.
			result = showDataList.FindIndex((string data) => data.Equals(str));
		}
		return result;
	}

	private string getShowStr(int value)
	{
		string text = string.Empty;
		// Without labels the value prints as decimal text; an index outside the list yields an
		// empty string.
		if (showDataList == null || showDataList.Count == 0)
		{
			text = value + string.Empty;
		}
		else if (value >= 0 && value < showDataList.Count)
		{
			text = showDataList[value];
		}
		return text;
	}

	private void decreaseTime()
	{
		// A press at the limit still fires the callback with the unchanged value; with min 0, step
		// 5 and value 3, the result is 0.
		currentValue -= stepLength;
		if (currentValue < minLimit)
		{
			currentValue = minLimit;
		}
		updateValue(currentValue, true);
		show();
	}

	private void increaseTime()
	{
		currentValue += stepLength;
		if (currentValue > maxLimit)
		{
			currentValue = maxLimit;
		}
		updateValue(currentValue, true);
		show();
	}

	private void Update()
	{
	}
}
