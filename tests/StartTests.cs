using System;
using System.IO;
using EvroNix.AK47BeastPrototype;
using UnityEngine;
using Xunit;

// The stand-in's world and clock are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class StartTests
{
    [Fact]
    public void LoadingThePluginQueuesTheBundleBesideItsDll()
    {
        new GameObject("BepInEx").AddComponent<AK47BeastPrototypePlugin>().SendMessage("Awake");
        string bundle = Path.Combine(
            Path.GetDirectoryName(typeof(AK47BeastPrototypePlugin).Assembly.Location), "ak47_beast");
        Assert.Equal([bundle], OtherLoader.OtherLoader.QueuedBundles);
        Assert.True(File.Exists(bundle));
    }
}

// Each test's scene is left inactive after it.
public abstract class Scene : IDisposable
{
    protected readonly Prefab rifle = new(new GameObject("Scene").transform);

    public void Dispose() => rifle.Aiming.transform.parent.gameObject.SetActive(false);
}
