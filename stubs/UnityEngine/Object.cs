// Stand-in for the Unity engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour, Transform), written for this project so the game's scripts run headless.
// The scenes are not in the repo: objects a scene would hold are made blank on first look-up.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string _name = "";
		internal bool destroyed;

		public Object()
		{
			PlayerLoop.EnsureContext();
		}

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = a is null || a.destroyed;
			bool bNull = b is null || b.destroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !(o == null);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && destroyed;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name;
		}

		/// <summary>A copy of a GameObject (a prefab here) under the parent.</summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (original as GameObject).Clone(parent) as T;
		}

		/// <summary>Takes effect at the end of the frame, as in Unity.</summary>
		public static void Destroy(Object obj)
		{
			if (obj != null)
				PlayerLoop.pendingDestroys.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			go.transform.root.gameObject.dontDestroyOnLoad = true;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in PlayerLoop.objects.ToArray())
			{
				if (go == null || !go.activeInHierarchy)
					continue;
				foreach (Component c in go.components)
				{
					if (c is T t && c != null)
						return t;
				}
			}
			return null;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroyOnLoad;
		internal bool isAsset;
		private readonly Transform _transform;

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			_transform = new Transform();
			_transform.owner = this;
			components.Add(_transform);
			if (!asset)
				PlayerLoop.objects.Add(this);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelfValue || destroyed)
					return false;
				Transform parent = _transform.parent;
				return parent == null ? !isAsset : parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			PlayerLoop.EnsureContext();
			if (activeSelfValue == value)
				return;
			activeSelfValue = value;
			RefreshLifecycle();
		}

		/// <summary>Runs Awake/OnEnable/OnDisable on this object and below, as their active state now asks.</summary>
		internal void RefreshLifecycle()
		{
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb)
					mb.Refresh();
			}
			foreach (Transform child in _transform.children.ToArray())
				child.gameObject.RefreshLifecycle();
		}

		/// <summary>
		/// An engine component (Button, Text, Image, ...) that the missing scene would hold is added
		/// blank when asked for; a script of the game is never made this way.
		/// </summary>
		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c))
					return c;
			}
			if (type.Assembly == typeof(GameObject).Assembly && !type.IsAbstract && typeof(Component).IsAssignableFrom(type))
				return AddComponent(type);
			return null;
		}

		/// <summary>Looks without adding anything.</summary>
		public bool TryGetComponent<T>(out T component)
		{
			component = (T)(object)components.Find(c => c is T);
			return component != null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
			{
				PlayerLoop.behaviours.Add(mb);
				mb.Refresh();
			}
			return c;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in PlayerLoop.objects.ToArray())
			{
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		/// <summary>Calls the named method on every script of this object, with the value when the method takes one.</summary>
		public void SendMessage(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				if (c is MonoBehaviour mb && PlayerLoop.FindMethod(mb.GetType(), methodName) != null)
				{
					received = true;
					PlayerLoop.Call(mb, methodName, value);
				}
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		internal GameObject Clone(Transform parent)
		{
			GameObject copy = new GameObject(name + "(Clone)");
			copy.activeSelfValue = false;
			copy.transform.SetParent(parent);
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localScale = transform.localScale;
			foreach (Component c in components)
			{
				if (!(c is Transform))
					copy.AddComponent(c.GetType());
			}
			foreach (Transform child in transform.children.ToArray())
				child.gameObject.Clone(copy.transform).activeSelfValue = child.gameObject.activeSelfValue;
			copy.SetActive(activeSelfValue);
			return copy;
		}

		internal void DestroyNow()
		{
			if (destroyed)
				return;
			foreach (Transform child in _transform.children.ToArray())
				child.gameObject.DestroyNow();
			foreach (Component c in components.ToArray())
				c.DestroyComponent();
			destroyed = true;
			_transform.parent?.children.Remove(_transform);
			PlayerLoop.objects.Remove(this);
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		internal virtual void DestroyComponent()
		{
			destroyed = true;
			owner.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		private bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				(this as MonoBehaviour)?.Refresh();
			}
		}
	}

	/// <summary>
	/// The engine calls Awake, OnEnable, Start, Update, OnDisable and OnDestroy by name, private or
	/// not, as Unity does.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool isEnabledNow;
		internal bool started;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		internal void Refresh()
		{
			if (destroyed)
				return;
			bool active = gameObject.activeInHierarchy;
			if (active && !awoken)
			{
				awoken = true;
				PlayerLoop.Call(this, "Awake");
			}
			bool run = active && enabled && !destroyed;
			if (run && !isEnabledNow)
			{
				isEnabledNow = true;
				PlayerLoop.Call(this, "OnEnable");
			}
			else if (!run && isEnabledNow)
			{
				isEnabledNow = false;
				PlayerLoop.Call(this, "OnDisable");
			}
		}

		internal override void DestroyComponent()
		{
			if (destroyed)
				return;
			if (isEnabledNow)
			{
				isEnabledNow = false;
				PlayerLoop.Call(this, "OnDisable");
			}
			if (awoken)
				PlayerLoop.Call(this, "OnDestroy");
			PlayerLoop.behaviours.Remove(this);
			base.DestroyComponent();
		}
	}

	public class Transform : Component
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		public Transform parent
		{
			get { return parentValue; }
			set { SetParent(value); }
		}

		public Transform root
		{
			get { return parentValue == null ? this : parentValue.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public void SetParent(Transform newParent)
		{
			parentValue?.children.Remove(this);
			parentValue = newParent;
			newParent?.children.Add(this);
			gameObject.RefreshLifecycle();
		}

		/// <summary>A child the scene would hold but that does not exist yet is made blank, named "0", "1", ...</summary>
		public Transform GetChild(int index)
		{
			while (children.Count <= index)
				new GameObject(children.Count.ToString()).transform.SetParent(this);
			return children[index];
		}

		/// <summary>Finds the path below this object; each missing object on it is made blank, named as in the path.</summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = current.children.Find(t => t.name == part);
				if (next == null)
				{
					next = new GameObject(part).transform;
					next.SetParent(current);
				}
				current = next;
			}
			return current;
		}

		public void SetAsLastSibling()
		{
			if (parentValue == null)
				return;
			parentValue.children.Remove(this);
			parentValue.children.Add(this);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			localEulerAngles = localEulerAngles + axis.normalized * angle;
		}
	}
}
