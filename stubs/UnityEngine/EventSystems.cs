// Stand-in for the Unity engine (UnityEngine.EventSystems: IEventSystemHandler, BaseEventData, ExecuteEvents,
// UIBehaviour). There is no event system object: ExecuteEvents.Execute calls the functor on every component of
// the target GameObject itself (not its children) that implements the handler interface.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public class BaseEventData { }

    public abstract class UIBehaviour : MonoBehaviour { }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        /// <summary>Returns true if at least one component handled it.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            bool handled = false;
            foreach (Component c in target.GetComponents<Component>())
            {
                if (c is T handler)
                {
                    functor(handler, eventData);
                    handled = true;
                }
            }
            return handled;
        }
    }
}
