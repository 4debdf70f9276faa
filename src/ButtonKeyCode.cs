/*
 * Turns key releases into simulated clicks on this object's Button. Instances that hear a key in
 * the same frame queue themselves in one shared static list. One frame later PressButtons presses
 * the most recently enabled one, or all queued buttons that allow multiple triggers.
 * QuitApplication queues a null marker that quits only if nothing else is queued.
 */
using System;
using System.Collections.Generic;
using LinqTools;
using MoreLinq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonKeyCode : MonoBehaviour
{
	/// <summary>
	/// Entries are (component, enable time, multiple-trigger flag, key). The list is emptied when
	/// any instance is enabled and by each PressButtons call.
	/// </summary>
	private static readonly List<Tuple<ButtonKeyCode, float, bool, KeyCode>> sButtonsPressed = new List<Tuple<ButtonKeyCode, float, bool, KeyCode>>();
	public KeyCode[] m_keyCodes = new KeyCode[] { KeyCode.Escape };
	public bool m_allowTriggerMultiple;
	private readonly FloatReactiveProperty m_enabledTime = new FloatReactiveProperty();
	private IReadOnlyReactiveProperty<float> m_enabledTimeRO;

	public IReadOnlyReactiveProperty<float> EnabledTime
	{
		get
		{
			if (m_enabledTimeRO == null)
			{
				m_enabledTimeRO = m_enabledTime.ToReadOnlyReactiveProperty();
			}
			return m_enabledTimeRO;
		}
	}

	public Button Button
	{
		get
		{
			return GetComponent<Button>();
		}
	}

	public bool Triggerable
	{
		get
		{
			Button button = Button;
			if (button != null && button.gameObject != null && button.gameObject.activeInHierarchy && button.enabled && button.interactable)
			{
				// The button also needs an enabled Canvas among its parents; GetAncestors skips
				// the button's own transform.
				return button.transform.GetAncestors().Select((Transform x) => x.GetComponent<Canvas>()).FirstOrDefault((Canvas x) => x != null && x.enabled) != null;
			}
			return false;
		}
	}

	private void Awake()
	{
		AwakeReactive();
	}

	protected virtual void AwakeReactive()
	{
		// The enable time lets PressButtons prefer, say, a popup enabled at 7 s over a screen
		// enabled at 3 s.
		this.OnEnableAsObservable().Select((Unit x) => Time.time).Do(delegate
		{
			sButtonsPressed.Clear();
		})
			.Subscribe(delegate(float x)
			{
				m_enabledTime.Value = x;
			})
			.AddTo(this);
		m_keyCodes.Select(delegate(KeyCode keyCode)
		{
			// DistinctUntilChanged turns the polled GetKeyUp value into one KeyCode per release.
			return (from x in this.ObserveEveryValueChanged((ButtonKeyCode x) => Input.GetKeyUp(keyCode)).DistinctUntilChanged()
				where x
				select x).Select((bool x) => keyCode);
		}).GroupBy((IObservable<KeyCode> x) => Unit.Default)
			.Select((IGrouping<Unit, IObservable<KeyCode>> x) => x.Merge())
			.ToObservable()
			.Switch()
			.Where((KeyCode x) => Triggerable)
			.Do(delegate(KeyCode x)
			{
				// The one-frame delay lets every instance that heard the same release queue itself
				// before PressButtons runs; a call that finds the list empty returns at once.
				sButtonsPressed.Add(Tuple.Create(this, EnabledTime.Value, m_allowTriggerMultiple, x));
			})
			.DelayFrame(1)
			.Do(delegate(KeyCode x)
			{
				PressButtons();
			})
			.Subscribe()
			.AddTo(this);
	}

	public static void QuitApplication()
	{
		// Keys queued during the two frames and 0.1 s take priority: the marker is then filtered
		// out and those buttons are pressed instead.
		Observable.Return(Unit.Default).Do(delegate
		{
			sButtonsPressed.Add(null);
		}).DelayFrame(2)
			.Delay(TimeSpan.FromSeconds(0.1))
			.Do(delegate
			{
				PressButtons();
			})
			.Subscribe();
	}

	public static void PressButtons()
	{
		if (sButtonsPressed.Count == 0)
		{
			return;
		}
		if (sButtonsPressed.Count == 1 && sButtonsPressed.FirstOrDefault() == null)
		{
			Debug.Log("Quit Application");
			Application.Quit();
			sButtonsPressed.Clear();
		}
		List<Tuple<ButtonKeyCode, float, bool, KeyCode>> list = (from x in sButtonsPressed
			where x != null && x.Item1.Triggerable
			orderby x.Item1.EnabledTime.Value descending
			select x).ToList();
		sButtonsPressed.Clear();
		if (list.Count <= 0)
		{
			return;
		}
		// If the newest entry lacks the multiple flag, it is pressed alone; otherwise every
		// flagged entry is pressed.
		if (!list.First().Item3)
		{
			PressButton(list.First().Item1.Button.gameObject);
			Debug.Log("Pressed " + list.First().Item1.name + " with KeyCode " + list.First().Item4);
			return;
		}
		list.Where((Tuple<ButtonKeyCode, float, bool, KeyCode> x) => x.Item3).ForEach(delegate(Tuple<ButtonKeyCode, float, bool, KeyCode> x)
		{
			Debug.Log("Pressed " + x.Item1.name + " with KeyCode " + x.Item4);
			PressButton(x.Item1.Button.gameObject);
		});
	}

	public static void PressButton(GameObject button)
	{
		// Sends enter and down now, then up, submit and exit after 0.1 s; the delayed step is
		// skipped if the button was destroyed.
		var pointer = new PointerEventData(EventSystem.current);
		ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerEnterHandler);
		ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerDownHandler);
		Observable.Return(Unit.Default).Delay(TimeSpan.FromSeconds(0.1)).Where((Unit x) => button != null)
			.Subscribe(delegate
			{
				ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerUpHandler);
				ExecuteEvents.Execute(button, pointer, ExecuteEvents.submitHandler);
				ExecuteEvents.Execute(button, pointer, ExecuteEvents.pointerExitHandler);
			})
			.AddTo(button);
	}
}
