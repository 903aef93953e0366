// Stand-in for the game: the classes the plugin reads and patches, the host's network state (set
// by the host's part), and the golden coin that the game ships in Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public class RunManager : MonoBehaviour
{
    public static RunManager instance;
    public List<Level> levels = new();
    public Level levelCurrent;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        if (instance == null)
            instance = this;
    }
}

public class Level : ScriptableObject
{
    public List<LevelValuables> ValuablePresets = new();
}

public class LevelValuables : ScriptableObject
{
    public List<PrefabRef> tiny = new();
}

public class PrefabRef
{
    public string ResourcePath;
    public object Bundle;
    public bool IsValid() => !string.IsNullOrEmpty(ResourcePath);
}

public class LevelGenerator : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateDoneApply() { }
}

public static class SemiFunc
{
    // Single player unless the host's part says otherwise.
    public static bool Multiplayer, MasterClient;
    internal const int PhysGrabObjectLayer = 16;

    public static bool IsMasterClientOrSingleplayer() => !Multiplayer || MasterClient;
    public static bool RunIsLevel() => RunManager.instance != null && RunManager.instance.levels.Contains(RunManager.instance.levelCurrent);
    public static LayerMask LayerMaskGetPhysGrabObject() => 1 << PhysGrabObjectLayer;
}

public class ValuableVolume : MonoBehaviour
{
    public enum Type { Tiny, Small, Medium, Big, Wide, Tall, VeryTall }
    public Type VolumeType;

    // The box is the volume's transform: a unit cube, scaled and turned with it.
    public Collider[] OverlapBoxCheck(LayerMask mask)
    {
        var toBox = transform.worldToLocalMatrix;
        return FindObjectsByType<Collider>(FindObjectsSortMode.None)
            .Where(c => (mask & (1 << c.gameObject.layer)) != 0)
            .Where(c => toBox.MultiplyPoint3x4(c.transform.position) is var p && Math.Abs(p.x) <= 0.5f && Math.Abs(p.y) <= 0.5f && Math.Abs(p.z) <= 0.5f)
            .ToArray();
    }
}

public class ValuableObject : MonoBehaviour
{
    public Value valuePreset;
}

public class Value : ScriptableObject
{
    public float valueMin, valueMax;
}

public class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;
}

// Stand-in only: builds the game's valuables into Resources, for the example and the tests.
public static class GameAssets
{
    public const string GoldenCoin = "Valuables/01 Tiny/Valuable Desert Golden Coin";

    // A grabbable gold coin: a mesh 10 cm across and 2 cm thin along z, 1 cm above its root.
    public static GameObject AddValuable(string path)
    {
        var coin = new GameObject(path.Split('/').Last()) { layer = SemiFunc.PhysGrabObjectLayer };
        coin.AddComponent<ValuableObject>().valuePreset = ScriptableObject.CreateInstance<Value>();
        coin.AddComponent<Rigidbody>();
        coin.AddComponent<Collider>();
        coin.AddComponent<PhysGrabObject>();

        var mesh = new GameObject("Mesh");
        mesh.transform.SetParent(coin.transform, false);
        mesh.transform.localPosition = new Vector3(0f, 0.01f, 0f);
        var box = new Mesh
        {
            vertices = Enumerable.Range(0, 8).Select(i =>
                new Vector3((i & 1) == 0 ? -0.05f : 0.05f, (i & 2) == 0 ? -0.05f : 0.05f, (i & 4) == 0 ? -0.01f : 0.01f)).ToArray(),
        };
        box.RecalculateBounds();
        mesh.AddComponent<MeshFilter>().sharedMesh = box;
        mesh.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));

        coin.Remove();
        Resources.Assets[path] = coin;
        return coin;
    }
}
