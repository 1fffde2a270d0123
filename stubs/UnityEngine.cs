// Stand-in for the Unity engine, with no rendering: the host's part sends the engine's messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<Object> all = [];
    private readonly int id = all.Count + 1;
    public Object() { all.Add(this); }
    public int GetInstanceID() => id;
}

public class GameObject : Object
{
    internal readonly List<Component> components = [];
    public readonly Transform transform;
    public int layer;
    public bool activeSelf { get; private set; } = true;

    /// <summary>
    /// The name is dropped here, unlike Unity, where it becomes the object's name.
    /// </summary>
    public GameObject(string name) { transform = AddComponent<Transform>(); }

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public void SetActive(bool value) { activeSelf = value; }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    /// <summary>
    /// Inactive objects are included here, whereas Unity's overload without includeInactive skips
    /// them.
    /// </summary>
    public T[] GetComponentsInChildren<T>() =>
        all.OfType<Component>().Where(c => c.transform.IsChildOf(transform)).OfType<T>().ToArray();

    /// <summary>
    /// Here every component with a matching method of any visibility receives the call, and a
    /// missing receiver is silent; Unity calls MonoBehaviours and by default logs an error when
    /// none receives it.
    /// </summary>
    public void SendMessage(string methodName, object value = null)
    {
        foreach (Component c in gameObject.components.ToArray())
        {
            MethodInfo m = c.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            m?.Invoke(c, m.GetParameters().Length == 0 ? null : [value]);
        }
    }
}

public class Transform : Component
{
    public Transform parent;
    /// <summary>
    /// position is a plain world value that parents never change, unlike Unity, where moving a
    /// parent moves its children.
    /// </summary>
    public Vector3 position, localScale = Vector3.one;
    public Quaternion rotation = Quaternion.LookRotation(Vector3.forward);
    public Vector3 forward => rotation.forward;
    public Vector3 up => rotation.up;
    public bool IsChildOf(Transform other) => this == other || parent != null && parent.IsChildOf(other);
}

public class MonoBehaviour : Component
{
    public void StartCoroutine(IEnumerator routine) { Time.Run(routine); }
}

public class WaitForSeconds(float seconds)
{
    public readonly float seconds = seconds;
}

public static class Time
{
    private static readonly List<(float due, IEnumerator routine)> waiting = [];
    public static float time { get; private set; }

    internal static void Run(IEnumerator routine)
    {
        if (routine.MoveNext()) waiting.Add((time + ((routine.Current as WaitForSeconds)?.seconds ?? 0f), routine));
    }

    // The engine's part: a frame passes.
    public static void Step(float seconds)
    {
        time += seconds;
        foreach (var entry in waiting.Where(e => e.due <= time).ToArray())
        {
            waiting.Remove(entry);
            Run(entry.routine);
        }
    }
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
    public static readonly Vector3 one = new(1f, 1f, 1f), forward = new(0f, 0f, 1f), up = new(0f, 1f, 0f);
    public float magnitude => MathF.Sqrt(Dot(this, this));
    public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : new();
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1f;
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
}

public struct Quaternion
{
    public Vector3 forward, up;
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
    {
        Vector3 f = forward.normalized;
        return new() { forward = f, up = (upwards - f * Vector3.Dot(upwards, f)).normalized };
    }
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public struct LayerMask
{
    private int mask;
    public static implicit operator int(LayerMask layerMask) => layerMask.mask;
    public static implicit operator LayerMask(int mask) => new() { mask = mask };
}

public enum QueryTriggerInteraction { Ignore }

public struct RaycastHit
{
    public Collider collider;
    public float distance;
    public Vector3 point, normal;
}

public class Collision
{
    public Collider collider;
}

// A sphere around its transform's position.
public class Collider : Component
{
    public float radius = 0.5f;
    public bool isTrigger;
    public Rigidbody attachedRigidbody => Body(transform);
    private static Rigidbody Body(Transform t) => t == null ? null : t.GetComponent<Rigidbody>() ?? Body(t.parent);
}

public class Rigidbody : Component;

public class HingeJoint : Component
{
    /// <summary>
    /// A settable field here; in Unity the physics engine computes it and it is read-only.
    /// </summary>
    public float angle;
}

public class MaterialPropertyBlock
{
    internal Dictionary<string, float> floats = [];
    public void SetFloat(string name, float value) { floats[name] = value; }
    public float GetFloat(string name) => floats.GetValueOrDefault(name);
}

public class Renderer : Component
{
    private Dictionary<string, float> floats = [];
    public void SetPropertyBlock(MaterialPropertyBlock block) { floats = new(block.floats); }
    public void GetPropertyBlock(MaterialPropertyBlock block) { block.floats = new(floats); }
}

public static class Physics
{
    private static readonly HashSet<(Collider, Collider)> ignored = [];

    public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
        int layerMask, QueryTriggerInteraction triggers)
    {
        Vector3 d = direction.normalized;
        return Object.all.OfType<Collider>().Where(c => Active(c.transform) && (layerMask & 1 << c.gameObject.layer) != 0
            && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore))
            .Select(c => Hit(c, origin, d))
            .Where(hit => hit.distance >= 0f && hit.distance <= maxDistance).ToArray();
    }

    /// <summary>
    /// Hits come in collider creation order and are cut at the buffer's length, whereas Unity
    /// leaves their order undefined.
    /// </summary>
    public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
        float maxDistance, int layerMask, QueryTriggerInteraction triggers)
    {
        RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, triggers).Take(results.Length).ToArray();
        hits.CopyTo(results, 0);
        return hits.Length;
    }

    private static RaycastHit Hit(Collider c, Vector3 origin, Vector3 d)
    {
        Vector3 offset = origin - c.transform.position;
        float b = Vector3.Dot(offset, d);
        float distance = -b - MathF.Sqrt(b * b - Vector3.Dot(offset, offset) + c.radius * c.radius);
        return new() { collider = c, distance = distance, point = origin + d * distance, normal = (offset + d * distance).normalized };
    }

    private static bool Active(Transform t) => t == null || t.gameObject.activeSelf && Active(t.parent);

    public static void IgnoreCollision(Collider a, Collider b, bool ignore)
    {
        if (ignore) ignored.UnionWith([(a, b), (b, a)]);
        else ignored.ExceptWith([(a, b), (b, a)]);
    }

    public static bool GetIgnoreCollision(Collider a, Collider b) => ignored.Contains((a, b));
}
