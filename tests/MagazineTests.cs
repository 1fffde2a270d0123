/*
 * Checks BeastMagazineAmmo, BeastMagazineRelease and ReleaseCycle. Each case starts with a
 * one-round magazine seated and settled and a second one held. Presses go through Prefab.Press,
 * and Time.Step moves the clock that ends the magazines' ignored collisions. ReleaseCycle is also
 * driven directly with magazine numbers, times, contact and paddle angles against a -16 degree
 * threshold.
 */
using AK47Beast;
using FistVR;
using UnityEngine;
using Xunit;

namespace Tests;

public class MagazineTests : Scene
{
    private readonly FVRFireArmMagazine seated, held;
    private readonly ReleaseCycle cycle = new();

    public MagazineTests()
    {
        // This is set before Magazine, because Magazine's Awake throws in the stub when the round
        // type has no default class.
        AM.DefaultRoundClasses[FireArmRoundType.Rifle762x39] = FireArmRoundClass.FMJ;
        seated = rifle.Magazine(1);
        held = rifle.Magazine(1);
        held.IsHeld = true;
        rifle.Seat(seated);
    }

    private bool Step(int magazine, float now, bool contact, float angle) =>
        cycle.Step(magazine, now, contact, angle, -16f);

    [Fact]
    public void AmmoFillsEverySlotWithTheDefaultClass()
    {
        AM.DefaultRoundClasses[FireArmRoundType.Pistol9x19] = FireArmRoundClass.AP;
        seated.m_capacity = 2;
        seated.RoundType = FireArmRoundType.Pistol9x19;
        seated.SendMessage("Awake");
        Assert.Equal([FireArmRoundClass.AP, FireArmRoundClass.AP], seated.DefaultLoadingPattern.Classes);
        // Zero capacity gives an empty pattern, not null.
        seated.m_capacity = 0;
        seated.SendMessage("Awake");
        Assert.Empty(seated.DefaultLoadingPattern.Classes);
    }

    [Fact]
    public void HeldMagazineOnThePaddleEjectsTheSeatedOneAndTheyIgnoreEachOtherFor025Seconds()
    {
        rifle.Press(held);
        Assert.Null(rifle.Gun.Magazine);
        // The clock is static and shared, so these times are relative to the press: the pair is
        // still ignored 0.24 s after it and restored by 0.26 s.
        Time.Step(0.24f);
        Assert.True(Prefab.Ignored(seated, held));
        Time.Step(0.02f);
        Assert.False(Prefab.Ignored(seated, held));
    }

    [Fact]
    public void OnDisableRestoresTheIgnoredPairs()
    {
        rifle.Press(held);
        rifle.Release.SendMessage("OnDisable");
        Assert.False(Prefab.Ignored(seated, held));
    }

    [Fact]
    public void MagazineNotHeldSeatedOrInAGunIsNoStriker()
    {
        // None of these three presses may eject: one uses a magazine that is not held, one uses
        // the seated magazine itself, and one uses a magazine already linked to the gun.
        held.IsHeld = false;
        rifle.Press(held);
        seated.IsHeld = held.IsHeld = true;
        rifle.Press(seated);
        held.FireArm = rifle.Gun;
        rifle.Press(held);
        Assert.Same(seated, rifle.Gun.Magazine);
    }

    [Fact]
    public void CycleFiresOncePerPressOfASettledMagazinePastTheThreshold()
    {
        // Magazine 2 first appears at 3 s and fires at 3.5 s only once the paddle is past -16. At
        // 3.56 s it is refused, 0.06 s after firing, even though the paddle returned at 3.55 s. At
        // 3.81 s it is refused because the paddle stayed at -20. It fires again at 4.01 s, after
        // the paddle returned at 4 s.
        Assert.False(Step(0, 1f, true, -20f));
        Step(1, 2f, false, 0f);
        Assert.False(Step(2, 3f, true, -20f));
        Assert.False(Step(2, 3.5f, true, -16f));
        Assert.True(Step(2, 3.5f, true, -16.1f));
        Assert.False(Step(2, 3.55f, false, 0f));
        Assert.False(Step(2, 3.56f, true, -20f));
        Assert.False(Step(2, 3.8f, false, -20f));
        Assert.False(Step(2, 3.81f, true, -20f));
        Assert.False(Step(2, 4f, false, 0f));
        Assert.True(Step(2, 4.01f, true, -20f));
    }
}
