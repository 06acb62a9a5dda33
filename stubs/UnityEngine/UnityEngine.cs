// Stand-in for the Unity engine: not the engine, only the part that creates a component and
// calls its Awake, so that the plug-in and the game's characters can run outside the game.
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
    }

    public class GameObject
    {
        // As the engine does: create the component, then call its Awake if it has one.
        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            var awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            awake?.Invoke(component, null);
            return component;
        }
    }
}
