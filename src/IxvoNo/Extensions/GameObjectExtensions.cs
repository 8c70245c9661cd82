using UnityEngine;

namespace IxvoNo.Extensions
{
	public static class GameObjectExtensions
	{
		/// <summary>The object's component of type T; one is added when it has none.</summary>
		public static T AddMissingComponent<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			if (component == null)
				component = gameObject.AddComponent<T>();

			return component;
		}

		/// <summary>
		/// The object's first component that is a T (a component type or an interface), or null when it has none; a
		/// missing one is logged as an error when logErrorIfMissing is set.
		/// </summary>
		public static T GetComponentAs<T>(this GameObject gameObject, bool logErrorIfMissing) where T : class
		{
			// Looking up by Type lets T be an interface as well as a component type; the match is
			// already a T, so the cast only changes its static type.
			Component component = gameObject.GetComponent(typeof(T));
			if (component == null)
			{
				if (logErrorIfMissing)
					Debug.LogErrorFormat("{0} has no component of type {1}", gameObject.name, typeof(T).Name);

				return null;
			}

			return component as T;
		}
	}
}
