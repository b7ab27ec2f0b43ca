// Stand-in for the Unity engine's objects, with the engine's own part that no script calls: the
// scene, and the frames that Engine plays.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    public static void DontDestroyOnLoad(Object target)
    {
        // One scene only: nothing to keep.
    }

    public static T[] FindObjectsOfType<T>() where T : Object
    {
        return GameObject.s_scene.Where(o => o.activeInHierarchy).SelectMany(o => o._components).OfType<T>().ToArray();
    }
}

public class Component : Object
{
    public GameObject gameObject;

    public Transform transform => gameObject.transform;
}

public class GameObject : Object
{
    internal static readonly List<GameObject> s_scene = new List<GameObject>();
    internal readonly List<Component> _components = new List<Component>();

    public GameObject(string name)
    {
        this.name = name;
        s_scene.Add(this);
        transform = AddComponent<Transform>();
    }

    public Transform transform { get; }

    public bool activeSelf { get; private set; } = true;

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// This only sets the flag; Unity also sends OnEnable or OnDisable.
    /// </summary>
    public void SetActive(bool value)
    {
        activeSelf = value;
    }

    /// <summary>
    /// Awake waits for the next PlayFrame here, whereas Unity calls Awake during AddComponent on an
    /// active object.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T();
        component.gameObject = this;
        _components.Add(component);
        return component;
    }

    public T GetComponent<T>() where T : Component
    {
        return _components.OfType<T>().FirstOrDefault();
    }

    public T GetComponentInChildren<T>() where T : Component
    {
        // This searches inactive children too; Unity's default skips inactive ones.
        return GetComponent<T>() ?? transform._children.Select(child => child.gameObject.GetComponentInChildren<T>()).FirstOrDefault(found => found != null);
    }

    /// <summary>
    /// A method that no component has is silently ignored here; Unity logs an error by default.
    /// </summary>
    public void SendMessage(string methodName, object value)
    {
        foreach (MonoBehaviour behaviour in _components.OfType<MonoBehaviour>())
        {
            behaviour.Send(methodName, value);
        }
    }
}

public class Transform : Component
{
    internal readonly List<Transform> _children = new List<Transform>();

    public Vector3 position;
    public Quaternion rotation = Quaternion.identity;

    public Transform parent { get; private set; }

    /// <summary>
    /// This leaves the transform in the old parent's child list, whereas Unity moves it. A null
    /// parent throws here, while Unity accepts it.
    /// </summary>
    public void SetParent(Transform newParent)
    {
        parent = newParent;
        newParent._children.Add(this);
    }

    public Transform FindChild(string childName)
    {
        return _children.FirstOrDefault(child => child.gameObject.name == childName);
    }
}

public class MonoBehaviour : Component
{
    internal bool _awoken;
    internal bool _started;

    public void StartCoroutine(IEnumerator routine)
    {
        Engine.Step(routine);
    }

    // Calls a message by name; what it throws is logged, as in Unity.
    internal void Send(string methodName, params object[] args)
    {
        MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        try
        {
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception, this);
        }
    }
}

// The engine's own part, which the host drives.
public static class Engine
{
    static readonly List<IEnumerator> s_coroutines = new List<IEnumerator>();

    public static void NewScene()
    {
        GameObject.s_scene.Clear();
        s_coroutines.Clear();
    }

    // Plays one frame: Awake, Start (once each), a step of each coroutine, OnGUI. True while a coroutine runs.
    public static bool PlayFrame()
    {
        MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>();
        foreach (MonoBehaviour behaviour in behaviours.Where(b => !b._awoken))
        {
            behaviour._awoken = true;
            behaviour.Send("Awake");
        }
        foreach (MonoBehaviour behaviour in behaviours.Where(b => !b._started))
        {
            behaviour._started = true;
            behaviour.Send("Start");
        }
        IEnumerator[] running = s_coroutines.ToArray();
        s_coroutines.Clear();
        foreach (IEnumerator routine in running)
        {
            Step(routine);
        }
        GUI.buttons.Clear();
        foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>())
        {
            behaviour.Send("OnGUI");
        }
        return s_coroutines.Count > 0;
    }

    // Runs a coroutine to its next yield; one that throws is logged and stops.
    internal static void Step(IEnumerator routine)
    {
        try
        {
            if (routine.MoveNext())
            {
                s_coroutines.Add(routine);
            }
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }
}
