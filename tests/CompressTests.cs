/*
 * Round-trips a comma-separated list of ghost timings through GameManager's string compression on
 * a fresh player loop, requiring the packed text to differ and decompress back exactly.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class CompressTests
{
    [Fact]
    public void CompressedStringReadsBackAsItWas()
    {
        PlayerLoop.Reset();
        GameObject asset = new GameObject("GameManager");
        asset.transform.SetParent(PlayerLoop.AssetRoot);
        GameManager manager = asset.AddComponent<GameManager>();
        string ghost = "0.000,0.004,0.009,0.013,1.002,1.007";

        string packed = manager.CompressString(ghost);

        Assert.NotEqual(ghost, packed);
        Assert.Equal(ghost, manager.DecompressString(packed));
    }
}
