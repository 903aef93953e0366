/*
 * Sets up the mod: Awake binds the config entries and applies every Harmony patch in the assembly.
 * BuildAndRegister, run once the RunManager is live, turns a copy of a small game valuable into
 * the token prefab. The copy keeps the template's components but gets a new value range, generated
 * coin visuals, a glow light, optional beam and sparkles, and a TokenEffects component, and is
 * then registered with REPOLib. The static TokenRef it stores is what the level patch spawns, and
 * a non-null TokenRef makes further build calls return at once.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using REPOLib.Modules;
using System;
using System.Linq;
using UnityEngine;

namespace TokenPirata;

[BepInPlugin(Plugin.Guid, Plugin.Name, Plugin.Version)]
[BepInDependency("REPOLib", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BaseUnityPlugin
{
    public const string Guid = "BrileRen.TokenPirata";
    public const string Name = "TokenPirata";
    public const string Version = "1.1.0";

    // Plantilla: moneda dorada pequeña del juego (se toman su geometría, escala y material; el visual del token
    // lo genera el código).
    private const string TemplatePath = "Valuables/01 Tiny/Valuable Desert Golden Coin";
    private const string PrefabId = "Valuables/Valuable Token Pirata";

    internal static ManualLogSource Log;
    /// <summary>
    /// Null until registration succeeds; it gates both building and spawning.
    /// </summary>
    internal static PrefabRef TokenRef;

    internal static ConfigEntry<float> SpawnChance;
    internal static ConfigEntry<float> ValueMin;
    internal static ConfigEntry<float> ValueMax;
    internal static ConfigEntry<float> Scale;
    internal static ConfigEntry<bool> Effects;
    internal static ConfigEntry<bool> AnnounceGrab;
    internal static ConfigEntry<float> HudSize;
    internal static ConfigEntry<float> HudVolume;

    /// <summary>
    /// Inactive parent kept across scene loads, so the prefab copy beneath it stays inactive.
    /// </summary>
    private static GameObject _holder;

    private void Awake()
    {
        Log = Logger;

        // The chance is read each time the host spawns, but the value range and size are baked
        // into the prefab once, at build time, so later edits to those take effect only in a new
        // session.
        SpawnChance = Config.Bind("General", "ProbabilidadPorNivel", 5f,
            new ConfigDescription("Probabilidad (%) de que aparezca un token pirata en cada nivel. Solo cuenta la del host. 100 = siempre.", new AcceptableValueRange<float>(0f, 100f)));
        ValueMin = Config.Bind("General", "ValorMinimo", 50000f, "Valor minimo del token en dolares. Solo cuenta el del host.");
        ValueMax = Config.Bind("General", "ValorMaximo", 60000f, "Valor maximo del token en dolares. Solo cuenta el del host.");
        Scale = Config.Bind("General", "Tamano", 1.6f, new ConfigDescription("Tamano del token respecto a la moneda dorada del juego. Todos los jugadores deben tener el mismo.", new AcceptableValueRange<float>(0.5f, 4f)));
        Effects = Config.Bind("Efectos", "Efectos", true, "El token flota y gira cuando esta quieto, con rayo de luz y particulas. Solo afecta a tu pantalla.");
        AnnounceGrab = Config.Bind("Efectos", "AvisoAlAgarrar", true, "Muestra el aviso \"YOU FOUND PIRATE SHOP ACCESS\" la primera vez que alguien agarra el token. Solo afecta a tu pantalla.");
        HudSize = Config.Bind("Efectos", "TamanoAviso", 0.6f, new ConfigDescription("Ancho del aviso respecto al ancho de la pantalla.", new AcceptableValueRange<float>(0.2f, 1f)));
        HudVolume = Config.Bind("Efectos", "VolumenAviso", 0.7f, new ConfigDescription("Volumen del sonido del aviso. 0 = sin sonido.", new AcceptableValueRange<float>(0f, 1f)));

        new Harmony(Guid).PatchAll();
        Log.LogInfo($"{Name} {Version} cargado.");
    }

    internal static void BuildAndRegister()
    {
        // Guards against rebuilding when RunManager wakes again. After a failed registration
        // TokenRef stays null, so the next call tries again.
        if (TokenRef != null)
            return;

        var template = FindTemplate();
        if (template == null)
        {
            Log.LogError("No se encontro ningun objeto de valor para usar como plantilla. El token no aparecera.");
            return;
        }

        _holder = new GameObject("TokenPirata Prefabs");
        // Deactivating the holder before instantiating means the clone is created inactive, so its
        // copied components do not run while it only serves as a prefab.
        _holder.SetActive(false);
        _holder.hideFlags = HideFlags.HideAndDontSave;
        UnityEngine.Object.DontDestroyOnLoad(_holder);

        // Copia de trabajo de la plantilla (nunca se registra la plantilla real).
        // La copia nace desactivada para que la red no la pueda despertar antes de tiempo.
        var clone = UnityEngine.Object.Instantiate(template, _holder.transform);
        clone.name = "Valuable Token Pirata";
        clone.transform.localPosition = Vector3.zero;
        clone.transform.localRotation = Quaternion.identity;

        var valuable = clone.GetComponent<ValuableObject>();
        if (valuable == null)
        {
            Log.LogError($"La plantilla \"{template.name}\" no tiene ValuableObject. El token no aparecera.");
            UnityEngine.Object.Destroy(_holder);
            return;
        }

        var value = ScriptableObject.CreateInstance<Value>();
        value.name = "Value - Token Pirata";
        // Min and Max tolerate swapped settings: ValorMinimo 60000 with ValorMaximo 50000 still
        // gives a 50000 to 60000 range.
        value.valueMin = Mathf.Min(ValueMin.Value, ValueMax.Value);
        value.valueMax = Mathf.Max(ValueMin.Value, ValueMax.Value);
        valuable.valuePreset = value;

        // Visuals are swapped before scaling. The new children sit in the root's local space, so
        // the scale set next resizes them too.
        ReplaceVisuals(clone);

        // Tamano relativo a la plantilla, para que sea grande respecto a la moneda del juego
        clone.transform.localScale = template.transform.localScale * Scale.Value;

        TokenRef = NetworkPrefabs.RegisterNetworkPrefab(PrefabId, clone);
        if (TokenRef == null)
        {
            Log.LogError("REPOLib no pudo registrar el token pirata.");
            return;
        }

        Log.LogInfo($"Token pirata registrado (plantilla: \"{template.name}\").");

        // Registration has already succeeded here, so a HUD load failure only loses the on-screen
        // notice and is logged as a warning.
        try
        {
            TokenHud.Load();
        }
        catch (Exception ex)
        {
            Log.LogWarning($"No se pudo cargar el aviso: {ex.Message}");
        }
    }

    private static GameObject FindTemplate()
    {
        // Resources.Load returns null when the path is absent, which sends the search to the
        // fallback list.
        var preferred = Resources.Load<GameObject>(TemplatePath);
        if (preferred != null)
            return preferred;

        Log.LogWarning($"No se encontro \"{TemplatePath}\". Buscando otra plantilla.");

        // Cualquier otro objeto de valor tiny del juego que no sea de red.
        foreach (string candidate in RunManager.instance.levels
            .Where(level => level != null && level.ValuablePresets != null)
            .SelectMany(level => level.ValuablePresets)
            .Where(preset => preset != null && preset.tiny != null)
            .SelectMany(preset => preset.tiny)
            .Where(prefabRef => prefabRef != null && prefabRef.IsValid() && prefabRef.Bundle == null)
            .Select(prefabRef => prefabRef.ResourcePath)
            .Distinct()
            .OrderBy(path => path, StringComparer.Ordinal))
        {
            // Skips paths REPOLib already holds as network prefabs. The distinct ordinal sort
            // makes the candidate order depend only on the set of paths, so the same game data
            // yields the same template.
            if (NetworkPrefabs.HasNetworkPrefab(candidate))
                continue;

            var candidateObject = Resources.Load<GameObject>(candidate);
            if (candidateObject != null)
                return candidateObject;
        }

        // Null when no candidate loads; BuildAndRegister then logs an error and leaves TokenRef
        // null.
        return null;
    }

    // Sustituye la geometria y el material de la copia por los del token. La forma se saca de los
    // limites de las mallas de todos los MeshRenderer de la plantilla.
    private static void ReplaceVisuals(GameObject prefab)
    {
        var root = prefab.transform;

        Material material = null;
        bool hasBounds = false;
        // Bounds are accumulated in the root's local space. hasBounds lets the first corner seed
        // them, so the zero origin is not pulled in.
        Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);

        foreach (var renderer in prefab.GetComponentsInChildren<MeshRenderer>(true))
        {
            var filter = renderer.GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                // Matriz usada por Unity en runtime: la del transform del MeshFilter.
                var matrix = root.worldToLocalMatrix * filter.transform.localToWorldMatrix;
                var localBounds = filter.sharedMesh.bounds;

                // Each bit of corner picks a sign per axis: bit 0 for x, bit 1 for y, bit 2 for z.
                // Corner 5 (binary 101) is therefore +x, -y, +z of the mesh's box.
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 localCorner = localBounds.center + Vector3.Scale(
                        localBounds.extents,
                        new Vector3((corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f));

                    Vector3 point = matrix.MultiplyPoint3x4(localCorner);
                    if (!hasBounds)
                    {
                        bounds = new Bounds(point, Vector3.zero);
                        hasBounds = true;
                    }
                    else
                    {
                        bounds.Encapsulate(point);
                    }
                }
            }

            // Keeps the first renderer's material, even if that renderer had no mesh, as the base
            // for the token material.
            if (material == null)
                material = renderer.sharedMaterial;

            renderer.enabled = false; // el visual original queda oculto
        }

        // Fallback box when no renderer had a mesh: 0.15 by 0.15 wide and 0.02 thick.
        if (!hasBounds)
            bounds = new Bounds(Vector3.zero, new Vector3(0.15f, 0.02f, 0.15f));

        var size = bounds.size;
        // flatAxis ends on the smallest dimension; ties keep the earlier axis.
        int flatAxis = 0;
        if (size.y < size[flatAxis]) flatAxis = 1;
        if (size.z < size[flatAxis]) flatAxis = 2;

        // Diametro real de la copia - asi la moneda tiene el mismo tamaño sea cual sea la plantilla
        float diameter = (size.x + size.y + size.z - size[flatAxis]) / 2f;

        // Worked example with the fallback box: size (0.15, 0.02, 0.15) gives flatAxis 1 and
        // diameter (0.15 + 0.02 + 0.15 - 0.02) / 2 = 0.15, the mean of the two wide sides.
        var normal = Vector3.zero;
        normal[flatAxis] = 1f;

        // Moneda del token, creada en runtime - ni assets web ni bundles externos.
        var coin = new GameObject("Token Pirata Visual")
        {
            layer = prefab.layer,
        };
        coin.transform.SetParent(root, false);
        coin.transform.localPosition = bounds.center;
        // Turns the coin mesh's up axis onto the template's thinnest axis, so the coin lies the
        // way the template did.
        coin.transform.localRotation = Quaternion.FromToRotation(Vector3.up, normal);
        // The scale is uniform, so the coin's thickness follows its diameter rather than the
        // template's thickness.
        coin.transform.localScale = Vector3.one * diameter;
        coin.AddComponent<MeshFilter>().sharedMesh = TokenArt.BuildCoinMesh();
        coin.AddComponent<MeshRenderer>().sharedMaterial = TokenArt.BuildMaterial(material);

        // Luz en runtime.
        var lightObject = new GameObject("Token Pirata Glow");
        lightObject.transform.SetParent(root, false);
        lightObject.transform.localPosition = bounds.center;

        var glow = lightObject.AddComponent<Light>();
        glow.type = LightType.Point;
        glow.color = new Color(1f, 0.78f, 0.25f);
        glow.range = 2.5f;
        glow.intensity = 1.5f;
        glow.shadows = LightShadows.None;

        var effectMaterial = TokenArt.BuildEffectMaterial();
        // BuildEffectMaterial returns null when neither particle shader is usable; the token then
        // keeps only the coin and the light.
        if (effectMaterial != null)
        {
            // Rayo de luz y chispas - solo visuales
            var beamObject = new GameObject("Token Pirata Beam") { layer = prefab.layer };
            beamObject.transform.SetParent(root, false);
            beamObject.transform.localPosition = bounds.center;
            beamObject.AddComponent<MeshFilter>().sharedMesh = TokenArt.BuildBeamMesh();
            var beamRenderer = beamObject.AddComponent<MeshRenderer>();
            beamRenderer.sharedMaterial = effectMaterial;
            beamRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            beamRenderer.receiveShadows = false;
            // The beam starts inactive. The sparkles object stays active, but BuildSparkles leaves
            // its emission disabled.
            beamObject.SetActive(false);

            var sparklesObject = new GameObject("Token Pirata Sparkles") { layer = prefab.layer };
            sparklesObject.transform.SetParent(root, false);
            sparklesObject.transform.localPosition = bounds.center;
            TokenArt.BuildSparkles(sparklesObject, effectMaterial);
        }
        else
        {
            Log.LogWarning("No se encontro shader para efectos. El token no tendra rayo ni particulas.");
        }

        prefab.AddComponent<TokenEffects>();
    }
}
