// Stand-in for OtherLoader: it queues the bundles' paths and loads none.
using System.Collections.Generic;
using System.IO;

namespace OtherLoader;

public static class OtherLoader
{
    public static readonly List<string> QueuedBundles = [];

    public static void RegisterDirectLoad(string folderPath, string guid, string dependencies,
        string loadFirst, string loadAny, string loadLast)
    {
        foreach (string bundle in string.Join(",", loadFirst, loadAny, loadLast).Split(','))
            if (bundle.Trim() != "") QueuedBundles.Add(Path.Combine(folderPath, bundle.Trim()));
    }
}
