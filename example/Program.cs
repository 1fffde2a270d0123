// The host's part, done as BepInEx, the bundle's prefab and the engine would.
using System;
using System.IO;
using AK47Beast;
using EvroNix.AK47BeastPrototype;
using FistVR;
using UnityEngine;

new GameObject("BepInEx").AddComponent<AK47BeastPrototypePlugin>().SendMessage("Awake");
foreach (string bundle in OtherLoader.OtherLoader.QueuedBundles)
    Console.WriteLine($"Queued {bundle}, present: {File.Exists(bundle)}");

// With a null parent, the targets and magazines made later under Aiming.transform.parent are roots
// and lie outside the rifle's hierarchy.
Prefab rifle = new Prefab(null);
// The target's centre is at z 101 with radius 1, so its surface is 100 m from the muzzle at 0; the
// aiming tests expect the dot at 99.9992 with size 0.006.
rifle.Target(100f);
rifle.Aiming.SendMessage("LateUpdate");
Transform dot = rifle.Aiming.SurfaceDot;
Console.WriteLine($"Target 100 m ahead: dot shown {dot.gameObject.activeSelf} at {dot.position.z:F4}, "
    + $"size {dot.localScale.x:F4}; reflex _ZeroDistance {rifle.ZeroDistance():F4}");

// This must come before Magazine, whose Awake looks up the class for RoundType, which defaults to
// Rifle762x39; a missing type throws.
AM.DefaultRoundClasses[FireArmRoundType.Rifle762x39] = FireArmRoundClass.FMJ;
FVRFireArmMagazine seated = rifle.Magazine(3), held = rifle.Magazine(3);
rifle.Seat(seated);
Console.WriteLine("Seated magazine: " + string.Join(",", seated.DefaultLoadingPattern.Classes));
held.IsHeld = true;
// A held magazine that is neither the seated one nor in a gun counts as a striker, so this press
// ejects the seated magazine.
rifle.Press(held);
Console.WriteLine($"Paddle pressed: ejected {rifle.Gun.Magazine == null}, magazines ignore each other {Prefab.Ignored(seated, held)}");
Time.Step(0.25f);
Console.WriteLine($"0.25 s later: they collide again {!Prefab.Ignored(seated, held)}");

// The bundle's rifle as its prefab is, and what the game and engine do with it.
public class Prefab
{
    public readonly BeastAiming Aiming;
    public readonly FVRFireArm Gun;
    public readonly BeastMagazineRelease Release;

    public Prefab(Transform parent)
    {
        Aiming = Part(parent).AddComponent<BeastAiming>();
        Aiming.Muzzle = Part(Aiming.transform).transform;
        Aiming.ReflexWindow = Part(Aiming.transform, -0.3f).AddComponent<Renderer>().transform;
        Aiming.SurfaceDot = Part(Aiming.transform).transform;
        // The brake spans z 0.01 to 0.09 in front of the muzzle, so the laser must skip the
        // rifle's own colliders to see past it.
        Part(Aiming.transform, 0.05f).AddComponent<Collider>().radius = 0.04f; // muzzle brake
        Gun = Aiming.gameObject.AddComponent<FVRFireArm>();
        GameObject paddle = Part(Aiming.transform, -0.2f);
        Release = paddle.AddComponent<BeastMagazineRelease>();
        Release.FireArm = Gun;
        Release.Joint = paddle.AddComponent<HingeJoint>();
    }

    /// <summary>
    /// The z is a world position; in the stub the parent only shapes the hierarchy, not where the
    /// part sits.
    /// </summary>
    public static GameObject Part(Transform parent, float z = 0f)
    {
        GameObject part = new("Part");
        part.transform.parent = parent;
        part.transform.position.z = z;
        return part;
    }

    // Its surface lies the distance ahead of the muzzle.
    public Collider Target(float distance)
    {
        // The collider is centred one radius beyond distance, so its near surface lies exactly at
        // distance.
        Collider target = Part(Aiming.transform.parent, distance + 1f).AddComponent<Collider>();
        target.radius = 1f;
        return target;
    }

    public FVRFireArmMagazine Magazine(int capacity)
    {
        GameObject magazine = Part(Aiming.transform.parent, -0.3f);
        magazine.AddComponent<Rigidbody>();
        magazine.AddComponent<Collider>();
        BeastMagazineAmmo ammo = magazine.AddComponent<BeastMagazineAmmo>();
        ammo.m_capacity = capacity;
        // Awake is sent after m_capacity is set, because Awake builds the loading pattern from it.
        ammo.SendMessage("Awake");
        return ammo;
    }

    // The magazine is seated and settles for 0.3 s.
    public void Seat(FVRFireArmMagazine magazine)
    {
        Gun.Magazine = magazine;
        magazine.FireArm = Gun;
        Release.SendMessage("FixedUpdate");
        Time.Step(0.3f);
    }

    // The magazine pushes the paddle to -20 degrees.
    public void Press(FVRFireArmMagazine striker)
    {
        // The angle is set before the contact and FixedUpdate messages, so that FixedUpdate
        // already sees the pushed paddle.
        Release.Joint.angle = -20f;
        Release.SendMessage("OnCollisionStay", new Collision { collider = striker.GetComponent<Collider>() });
        Release.SendMessage("FixedUpdate");
    }

    public float ZeroDistance()
    {
        MaterialPropertyBlock reflex = new();
        Aiming.ReflexWindow.GetComponent<Renderer>().GetPropertyBlock(reflex);
        return reflex.GetFloat("_ZeroDistance");
    }

    public static bool Ignored(FVRFireArmMagazine a, FVRFireArmMagazine b) =>
        Physics.GetIgnoreCollision(a.GetComponent<Collider>(), b.GetComponent<Collider>());
}
