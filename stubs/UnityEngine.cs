// Stand-in for the game engine (UnityEngine, UnityEngine.UI, TMPro): not the engine, only the
// objects, components and calls that the plugin and its loader use, so their code can run here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public string name { get; set; }

		/// <summary>
		/// Copies the original's GameObject with its components and children under parent; fields of
		/// the copies that point into the original point to their copies.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			var copies = new Dictionary<Object, Object>();
			GameObject copy = Copy(original as GameObject ?? (original as Component).gameObject, copies);
			foreach (Object item in copies.Values)
				for (Type type = item.GetType(); type != typeof(Object); type = type.BaseType)
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (field.GetValue(item) is Object target && copies.TryGetValue(target, out Object mapped))
							field.SetValue(item, mapped);
			copy.transform.SetParent(parent);
			return (T)copies[original];
		}

		private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
		{
			var copy = (GameObject)original.MemberwiseClone();
			copy.components = new List<Component>();
			copies[original] = copy;
			foreach (Component component in original.components)
			{
				var part = (Component)component.MemberwiseClone();
				copy.components.Add(part);
				copies[component] = part;
				if (part is Transform transform) transform.children = new List<Transform>();
			}
			foreach (Transform child in original.transform.children)
				Copy(child.gameObject, copies).transform.SetParent(copy.transform);
			return copy;
		}

		/// <summary>
		/// A destroyed component gets its OnDestroy; a destroyed GameObject leaves its parent with all
		/// its components.
		/// </summary>
		public static void Destroy(Object obj)
		{
			// Destruction takes effect at once here, and the object leaves its parent immediately,
			// unlike Unity, which delays it until after the current Update loop.
			if (obj is GameObject gameObject)
			{
				gameObject.transform.SetParent(null);
				foreach (Component component in gameObject.components.ToArray()) Destroy(component);
			}
			else if (obj is Component component && component.gameObject.components.Remove(component))
				Message(component, "OnDestroy");
		}

		internal static void Message(Component component, string method)
		{
			component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();

		/// <summary>
		/// Every GameObject has a Transform; a RectTransform among the component types takes its place.
		/// </summary>
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			if (!Array.Exists(components, typeof(Transform).IsAssignableFrom)) AddComponent(typeof(Transform));
			foreach (Type type in components) AddComponent(type);
		}

		public bool activeSelf { get; private set; } = true;

		public Transform transform => GetComponent<Transform>();

		/// <summary>
		/// Only sets the flag, unlike Unity, which also runs OnEnable or OnDisable on the object's
		/// behaviours.
		/// </summary>
		public void SetActive(bool value) => activeSelf = value;

		public T GetComponent<T>() where T : class => components.Find(component => component is T) as T;

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		/// <summary>
		/// Runs the new component's Awake, as the engine does.
		/// </summary>
		public Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			Message(component, "Awake");
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;

		public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
	}

	public class Transform : Component
	{
		private Transform m_parent;
		internal List<Transform> children = new List<Transform>();

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		/// <summary>
		/// Matches only a direct child's name, unlike Unity's Transform.Find, which also accepts a
		/// path such as "a/b".
		/// </summary>
		public Transform Find(string name) => children.Find(child => child.gameObject.name == name);

		public void SetParent(Transform parent)
		{
			m_parent?.children.Remove(this);
			m_parent = parent;
			parent?.children.Add(this);
		}

		public void SetSiblingIndex(int index)
		{
			m_parent.children.Remove(this);
			m_parent.children.Insert(Math.Min(index, m_parent.children.Count), this);
		}

		public void SetAsLastSibling() => SetSiblingIndex(m_parent.childCount);
	}

	public class RectTransform : Transform
	{
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color green => new Color(0f, 1f, 0f);
		public static Color gray => new Color(0.5f, 0.5f, 0.5f);

		public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
	}

	public static class Mathf
	{
		public static float Floor(float f) => (float)Math.Floor(f);
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		/// <summary>
		/// Starts as default(Color) here, unlike Unity's Graphic, whose color starts white.
		/// </summary>
		public Color color;
	}
}

namespace TMPro
{
	[Flags]
	public enum FontStyles { Normal = 0, Italic = 2 }

	public class TMP_Text : UnityEngine.UI.Graphic
	{
		public string text;
		public FontStyles fontStyle;
	}
}
