// Stand-in for Unity's event system (UnityEngine.EventSystems): the pointer handler interfaces, PointerEventData and
// EventTrigger with its entries. EngineLoop's Click, PointerDown/Up/Enter/Exit and Drag deliver the host's input.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IDragHandler { void OnDrag(PointerEventData eventData); }

	public class BaseEventData { }

	// position: the pointer's screen point (a press starts at the pressed object's position).
	public class PointerEventData : BaseEventData
	{
		public Vector2 position { get; set; }
	}

	/// <summary>
	/// Only the first six of Unity's trigger kinds exist here, with the same values. Unity also has
	/// drop, scroll, selection, begin and end drag, submit and cancel kinds, which this
	/// EventTrigger neither lists nor handles.
	/// </summary>
	public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Drag }

	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
		IPointerClickHandler, IDragHandler
	{
		[Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }
		[Serializable]
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		[field: SerializeField] public List<Entry> triggers { get; set; } = new List<Entry>();

		void Run(EventTriggerType id, BaseEventData data) { foreach (var e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data); }
		public virtual void OnPointerEnter(PointerEventData eventData) => Run(EventTriggerType.PointerEnter, eventData);
		public virtual void OnPointerExit(PointerEventData eventData) => Run(EventTriggerType.PointerExit, eventData);
		public virtual void OnPointerDown(PointerEventData eventData) => Run(EventTriggerType.PointerDown, eventData);
		public virtual void OnPointerUp(PointerEventData eventData) => Run(EventTriggerType.PointerUp, eventData);
		public virtual void OnPointerClick(PointerEventData eventData) => Run(EventTriggerType.PointerClick, eventData);
		public virtual void OnDrag(PointerEventData eventData) => Run(EventTriggerType.Drag, eventData);
	}
}
