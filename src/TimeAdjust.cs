/*
 * Provides the same stepper behaviour as Stepper, but for a time value that is formatted through
 * TimeUtil, and the widget hides itself after a delay. Button and field clicks arrive through
 * EventTriggerListener. Typed text is either a bare integer in the same unit as the limits or a
 * time string converted by TimeUtil. Every accepted change goes through updateTime, which writes
 * the text and fires the callback. Each show call restarts a 3.601-second hide timer, and clicking
 * the input field cancels that timer while the user edits.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TimeAdjust : MonoBehaviour
{
	private GameObject decreaseObj;

	private GameObject increaseObj;

	private GameObject inputObj;

	private InputField timeInput;

	private int minLimit;

	private int maxLimit;

	private int currentTime;

	private string currentTimeStr;

	private int stepLength = 1;

	/// <summary>
	/// Fires only for changes the user makes; setup passes needCallback false.
	/// </summary>
	private CallbackDelegate.StepperCallback timeChangeCallback;

	public void setAdjustTimeCallback(CallbackDelegate.StepperCallback callback)
	{
		timeChangeCallback = callback;
	}

	public void setStepLength(int len)
	{
		if (len > 0)
		{
			stepLength = len;
		}
	}

	public int getCurrenTime()
	{
		return currentTime;
	}

	private void Awake()
	{
		decreaseObj = GameObjectPanelExtend.getChildByName(gameObject, "DecreaseBtn");
		increaseObj = GameObjectPanelExtend.getChildByName(gameObject, "IncreaseBtn");
		inputObj = GameObjectPanelExtend.getChildByName(gameObject, "InputField");
		timeInput = inputObj.GetComponent<InputField>();
	}

	private void Start()
	{
		EventTriggerListener.Get(decreaseObj).onClick += onDecreaseClick;
		EventTriggerListener.Get(increaseObj).onClick += onIncreaseClick;
		timeInput.onEndEdit.AddListener(onInputEnd);
		EventTriggerListener.Get(inputObj).onClick += onInputFieldClick;
	}

	private void onInputFieldClick(GameObject obj, PointerEventData data)
	{
		StopCoroutine("delayHidden");
	}

	private void onInputEnd(string str)
	{
		checkInput(str);
		show();
	}

	private void onDecreaseClick(GameObject obj, PointerEventData data)
	{
		decreaseTime();
	}

	private void onIncreaseClick(GameObject obj, PointerEventData data)
	{
		increaseTime();
	}

	private void reset()
	{
		string text = (currentTimeStr = TimeUtil.TimeUtil.millisSecToStr(currentTime, 1, false));
		timeInput.text = text;
	}

	private void checkInput(string str)
	{
		int num = 0;
		if (string.IsNullOrEmpty(str))
		{
			reset();
		}
		else if (int.TryParse(str, out num))
		{
			updateTime(num, true);
		}
		else
		{
			// A negative result from the conversion counts as unparseable text and restores the
			// last valid display.
			num = TimeUtil.TimeUtil.timerStrToMilliSecond(str);
			if (num < 0)
			{
				reset();
			}
			else
			{
				updateTime(num, true);
			}
		}
	}

	private void updateTime(int time, bool needCallback)
	{
		if (time >= minLimit && time <= maxLimit)
		{
			currentTime = time;
			string text = (currentTimeStr = TimeUtil.TimeUtil.millisSecToStr(currentTime, 1, false));
			timeInput.text = text;
			if (needCallback && timeChangeCallback != null)
			{
				timeChangeCallback(currentTime);
			}
		}
		else
		{
			reset();
		}
	}

	private void decreaseTime()
	{
		// A press at the limit is clamped and still fires the callback with the unchanged time.
		currentTime -= stepLength;
		if (currentTime < minLimit)
		{
			currentTime = minLimit;
		}
		updateTime(currentTime, true);
		show();
	}

	private void increaseTime()
	{
		currentTime += stepLength;
		if (currentTime > maxLimit)
		{
			currentTime = maxLimit;
		}
		updateTime(currentTime, true);
		show();
	}

	public void init(int min, int max, int current, int stepLen)
	{
		setup(min, max, current);
		setStepLength(stepLen);
	}

	/// <summary>
	/// Same rules as Stepper.setup. Negative input zeroes all three values, min at or above max
	/// collapses all three to max, and otherwise current is clamped. The callback is not fired.
	/// </summary>
	public void setup(int min, int max, int current)
	{
		minLimit = min;
		maxLimit = max;
		currentTime = current;
		if (min < 0 || current < 0 || max < 0)
		{
			currentTime = 0;
			minLimit = 0;
			maxLimit = 0;
			reset();
			return;
		}
		if (min == max)
		{
			minLimit = max;
			maxLimit = max;
			currentTime = max;
		}
		else if (min > max)
		{
			minLimit = max;
			maxLimit = max;
			currentTime = max;
		}
		else if (currentTime < min)
		{
			currentTime = min;
		}
		else if (currentTime > max)
		{
			currentTime = max;
		}
		updateTime(currentTime, false);
	}

	/// <summary>
	/// The coroutine is started and stopped by its string name, because Unity can only stop a
	/// string-started coroutine by that same name. Stopping first keeps a single timer running, so
	/// each click or edit pushes the hide back by the full delay.
	/// </summary>
	public void show()
	{
		GameObjectPanelExtend.setVisible(gameObject, true);
		StopCoroutine("delayHidden");
		StartCoroutine("delayHidden");
	}

	private IEnumerator delayHidden()
	{
		yield return new WaitForSeconds(3.601f);
		GameObjectPanelExtend.setVisible(gameObject, false);
		yield return 0;
	}

	private void Update()
	{
	}
}
