/*
 * Checks BeastAiming frame by frame on the rifle that the Scene base builds. Dot sends LateUpdate
 * and returns the dot's z, or -1 when the dot is hidden, so one number covers both position and
 * visibility. The cases read back the reflex window's turn and _ZeroDistance, the dot's offset,
 * facing and scale, and which colliders the laser counts.
 */
using AK47Beast;
using UnityEngine;
using Xunit;

namespace Tests;

public class AimingTests : Scene
{
    private BeastAiming Aiming => rifle.Aiming;

    // Where the dot shows after a frame, or -1.
    private float Dot()
    {
        Aiming.SendMessage("LateUpdate");
        return Aiming.SurfaceDot.gameObject.activeSelf ? Aiming.SurfaceDot.position.z : -1f;
    }

    [Fact]
    public void ReflexWindowTurnsToTheZeroPointKeepingTheRiflesUp()
    {
        // With up (1,1,0) against forward z, the rifle's up becomes (0.707,0.707,0). The window,
        // raised to 5 m at z -0.3, must aim at (0,0,50), giving forward.y = -5/50.548, and still
        // keep that up.
        Aiming.transform.rotation = Quaternion.LookRotation(Vector3.forward, new Vector3(1f, 1f, 0f));
        Transform window = Aiming.ReflexWindow;
        window.position.y = 5f;
        Dot();
        Vector3 toZero = new Vector3(0f, 0f, 50f) - window.position;
        Assert.Equal(toZero.y / toZero.magnitude, window.forward.y, 4);
        Assert.Equal(0.707f, window.up.x, 2);
        Assert.Equal(toZero.magnitude, rifle.ZeroDistance(), 4);
        Aiming.ReflexEnabled = false;
        Dot();
        Assert.False(window.gameObject.activeSelf);
    }

    [Fact]
    public void LaserPutsADotSizedByDistanceUpToItsCap()
    {
        Collider target = rifle.Target(100f);
        // The dot sits 0.0008 m short of the surface and faces back along the hit normal.
        Assert.Equal(100f - 0.0008f, Dot(), 4);
        Assert.Equal(-1f, Aiming.SurfaceDot.forward.z, 4);
        Assert.Equal(0.006f, Aiming.SurfaceDot.localScale.x, 6);
        Aiming.LaserMaxRange = 1000f;
        target.transform.position.z = 801f;
        Dot();
        Assert.Equal(0.018f, Aiming.SurfaceDot.localScale.x, 6);
    }

    // The muzzle brake and 63 targets fill the buffer.
    [Fact]
    public void DotTakesTheNearestOfAllHitsSkippingTheRifleIgnoreRaycastAndTriggers()
    {
        rifle.Target(3f).gameObject.layer = 2;
        rifle.Target(4f).isTrigger = true;
        // These are created before the 10 m target, and the stub returns hits in creation order,
        // so the 10 m target falls outside the full buffer and must still be found.
        for (int i = 0; i < 63; i++) rifle.Target(50f);
        rifle.Target(10f);
        Assert.Equal(10f - 0.0008f, Dot(), 4);
    }

    [Fact]
    public void DotIsHiddenWithTheLaserOffOrNoHitAndLeftAloneWithAPartMissing()
    {
        rifle.Target(100f);
        Aiming.LaserEnabled = false;
        Assert.Equal(-1f, Dot());
        Aiming.LaserEnabled = true;
        Aiming.LaserMaxRange = 50f;
        Assert.Equal(-1f, Dot());
        Aiming.SurfaceDot.gameObject.SetActive(true);
        Aiming.Muzzle = null;
        // With Muzzle gone the frame does nothing, so the dot keeps its forced-on state at z 0.
        Assert.Equal(0f, Dot());
    }
}
