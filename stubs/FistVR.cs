// Stand-in for the game's FistVR API.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR;

public enum FireArmRoundType { Rifle762x39, Pistol9x19 }

public enum FireArmRoundClass { FMJ, AP }

public class FVRMagazineLoadingPattern
{
    public FireArmRoundClass[] Classes;
}

public class FVRFireArmMagazine : MonoBehaviour
{
    public int m_capacity;
    public FireArmRoundType RoundType;
    public FVRMagazineLoadingPattern DefaultLoadingPattern;
    public FVRFireArm FireArm;
    public bool IsHeld;
    public virtual void Awake() { }
}

public class FVRFireArm : MonoBehaviour
{
    public FVRFireArmMagazine Magazine;

    /// <summary>
    /// The argument is ignored and only the two links are cleared, with none of the game's release
    /// handling.
    /// </summary>
    public void EjectMag(bool physicalRelease)
    {
        Magazine.FireArm = null;
        Magazine = null;
    }
}

public static class AM
{
    // Filled by the host's part.
    public static readonly Dictionary<FireArmRoundType, FireArmRoundClass> DefaultRoundClasses = [];
    public static FireArmRoundClass GetDefaultRoundClass(FireArmRoundType type) => DefaultRoundClasses[type];
}
