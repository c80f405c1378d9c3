// Stands in for the engine's UnityEngine.EventSystems (event system, pointer events, handler interfaces).
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }

		/// <summary>
		/// There is no OnDisable here, so current keeps pointing at a disabled event system;
		/// Unity's clears it when disabled.
		/// </summary>
		void OnEnable() { current = this; }
	}

	public class BaseEventData
	{
		/// <summary>
		/// The event system argument is dropped here; Unity's BaseEventData keeps it.
		/// </summary>
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public static class ExecuteEvents
	{
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerClickHandler> pointerClickHandler
		{
			get { return (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData); }
		}

		// Runs the function on each active, enabled component of the object that handles T.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
		{
			if (target == null || !target.activeInHierarchy)
			{
				return false;
			}
			bool handled = false;
			foreach (Component component in target.GetComponents<Component>())
			{
				Behaviour behaviour = component as Behaviour;
				if (component is T && (behaviour == null || behaviour.enabled))
				{
					functor((T)(object)component, eventData);
					handled = true;
				}
			}
			return handled;
		}
	}
}
