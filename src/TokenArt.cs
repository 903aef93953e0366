/*
 * Produces the token's runtime assets from code and one embedded mesh resource: the coin mesh, a
 * gold material built over a base material, a transparent effect material, a beam tube and a
 * sparkle system. Plugin.ReplaceVisuals calls these while building the prefab. The beam and
 * sparkles both need the material from BuildEffectMaterial. Each mesh, material and texture
 * created here is marked HideAndDontSave, so it is neither saved with scenes nor unloaded as
 * unused.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace TokenPirata;

/// <summary>
/// Todo el token sale de aqui: no depende de assets web ni de bundles externos.
///   - Moneda dorada (malla embebida) -> GameObject hijo
///   - Material dorado generado por código (textura 4x4)
///   - Rayo de luz y particulas en runtime -> GameObject hijo
/// </summary>
internal static class TokenArt
{
    internal static readonly Color Gold = new Color(1.00f, 0.74f, 0.18f);
    private const int TextureSize = 4;
    /// <summary>
    /// Sides of the beam tube; BuildBeamMesh sizes its arrays from it.
    /// </summary>
    private const int CrossSides = 12;
    private const string MeshResource = "TokenPirata.Assets.token.mesh";

    /// <summary>Malla de la moneda guardada como recurso embebido.</summary>
    public static Mesh BuildCoinMesh()
    {
        Vector3[] vertices;
        Vector3[] normals;
        int[] triangles;

        // A missing resource yields a null stream. The BinaryReader constructor then throws, and
        // the exception propagates out of BuildAndRegister.
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(MeshResource))
        using (BinaryReader reader = new BinaryReader(stream))
        {
            // Layout, little-endian: vertex count, index count, then positions as xyz floats,
            // normals as xyz floats, and the triangle indices as ints.
            int vertexCount = reader.ReadInt32();
            int triangleCount = reader.ReadInt32();

            vertices = new Vector3[vertexCount];
            normals = new Vector3[vertexCount];
            triangles = new int[triangleCount];

            for (int i = 0; i < vertexCount; i++)
                vertices[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            for (int i = 0; i < vertexCount; i++)
                normals[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            for (int i = 0; i < triangleCount; i++)
                triangles[i] = reader.ReadInt32();
        }

        var mesh = new Mesh();
        mesh.name = "Token Pirata";
        mesh.vertices = vertices;
        mesh.normals = normals;
        // UVs are all zero, so every vertex samples the texture's corner texel.
        mesh.uv = new Vector2[vertices.Length];
        mesh.triangles = triangles;
        mesh.RecalculateBounds();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        return mesh;
    }

    public static Material BuildMaterial(Material baseMaterial)
    {
        var material = baseMaterial != null ? new Material(baseMaterial) : new Material(Shader.Find("Standard"));
        material.name = "Token Pirata";
        material.hideFlags = HideFlags.HideAndDontSave;

        var texture = BuildTexture();

        // Both the built-in names (_MainTex, _Color) and the _BaseMap/_BaseColor names are set
        // when present. Whichever names the shader uses get the gold texture and a white tint that
        // leaves the texture unchanged.
        if (material.HasProperty("_MainTex"))
            material.SetTexture("_MainTex", texture);
        if (material.HasProperty("_BaseMap"))
            material.SetTexture("_BaseMap", texture);
        if (material.HasProperty("_Color"))
            material.SetColor("_Color", Color.white);
        if (material.HasProperty("_BaseColor"))
            material.SetColor("_BaseColor", Color.white);

        // Clears the template's normal and metallic maps so its surface detail does not show over
        // the flat gold.
        if (material.HasProperty("_BumpMap"))
            material.SetTexture("_BumpMap", null);
        if (material.HasProperty("_MetallicGlossMap"))
            material.SetTexture("_MetallicGlossMap", null);
        if (material.HasProperty("_Metallic"))
            material.SetFloat("_Metallic", 0.8f);
        if (material.HasProperty("_Glossiness"))
            material.SetFloat("_Glossiness", 0.7f);

        // Emision para que el token brille por si solo
        if (material.HasProperty("_EmissionColor"))
        {
            // The keyword must be on for the emission colour to render; the emission map reuses
            // the gold texture.
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", new Color(0.45f, 0.32f, 0.06f));
            if (material.HasProperty("_EmissionMap"))
                material.SetTexture("_EmissionMap", texture);
        }

        return material;
    }

    /// <summary>Material para el rayo y las particulas. Usa un shader de particulas
    /// Unlit y sin niebla, asi que no depende de la escena.</summary>
    public static Material BuildEffectMaterial()
    {
        // Tries the first shader name, then Unity's built-in particle shader. An unsupported
        // shader counts as missing, and null tells the caller to skip effects.
        var shader = Shader.Find("Semiwork/Particles Unlit No Fog");
        if (shader == null || !shader.isSupported)
            shader = Shader.Find("Particles/Standard Unlit");
        if (shader == null || !shader.isSupported)
            return null;

        var material = new Material(shader);
        material.name = "Token Pirata Effect";
        material.hideFlags = HideFlags.HideAndDontSave;

        // Fade-style setup: source-alpha blending, and no depth writes, so overlapping effects do
        // not hide each other. Culling is off so both faces of the beam tube draw. 3000 is Unity's
        // Transparent render queue.
        material.SetOverrideTag("RenderType", "Transparent");
        if (material.HasProperty("_Mode"))
            material.SetFloat("_Mode", 2f);                                  // Fade
        if (material.HasProperty("_SrcBlend"))
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
        if (material.HasProperty("_DstBlend"))
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        if (material.HasProperty("_ZWrite"))
            material.SetFloat("_ZWrite", 0f);
        if (material.HasProperty("_Cull"))
            material.SetFloat("_Cull", (float)UnityEngine.Rendering.CullMode.Off);
        material.EnableKeyword("_ALPHABLEND_ON");
        material.DisableKeyword("_EMISSION");
        material.renderQueue = 3000;

        var color = new Color(1f, 0.85f, 0.35f, 0.35f);
        if (material.HasProperty("_BaseColor"))
            material.SetColor("_BaseColor", color);
        if (material.HasProperty("_Color"))
            material.SetColor("_Color", color);

        return material;
    }

    /// <summary>Rayo de luz: tubo de 12 caras y 5 m de alto, LOCAL al token. Asi el rayo
    /// se mueve con el token y no hace falta seguirlo en cada frame.</summary>
    public static Mesh BuildBeamMesh()
    {
        const float length = 5f;      // largo del rayo, hacia arriba
        const float halfWidth = 0.05f; // el rayo tiene 10 cm de ancho

        // Thirteen rings of two vertices: the last pair sits at 2π, on the first pair's positions,
        // so the tube closes without wrapping indices. That gives 26 vertices and 12 sides × 6 =
        // 72 indices.
        Vector3[] vertices = new Vector3[(CrossSides + 1) * 2];
        Color[] colors = new Color[vertices.Length];
        Vector2[] uv = new Vector2[vertices.Length];
        int[] triangles = new int[CrossSides * 2 * 3];

        for (int i = 0; i <= CrossSides; i++)
        {
            float angle = (i * Mathf.PI * 2f) / CrossSides;
            Vector3 offset = new Vector3(Mathf.Cos(angle) * halfWidth, 0f, Mathf.Sin(angle) * halfWidth);

            vertices[i * 2] = offset;                                  // brillante junto al token
            vertices[i * 2 + 1] = offset + Vector3.up * length;        // se desvanece arriba
            colors[i * 2] = new Color(1f, 1f, 1f, 1f);
            colors[i * 2 + 1] = new Color(1f, 1f, 1f, 0f);
            // Every UV is the centre point, so the beam samples one spot of whatever texture the
            // material has.
            uv[i * 2] = new Vector2(0.5f, 0.5f);
            uv[i * 2 + 1] = new Vector2(0.5f, 0.5f);
        }

        int t = 0;
        for (int i = 0; i < CrossSides; i++)
        {
            int bottom = i * 2;
            // Each side is two triangles over vertices b, b+1, b+2 and b+2, b+1, b+3; for i = 0
            // that is 0,1,2 and 2,1,3.
            triangles[t++] = bottom;
            triangles[t++] = bottom + 1;
            triangles[t++] = bottom + 2;
            triangles[t++] = bottom + 2;
            triangles[t++] = bottom + 1;
            triangles[t++] = bottom + 3;
        }

        var mesh = new Mesh();
        mesh.name = "Token Pirata Beam";
        mesh.vertices = vertices;
        mesh.colors = colors;
        mesh.uv = uv;
        mesh.triangles = triangles;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        return mesh;
    }

    /// <summary>Chispas subiendo del token, simuladas en espacio de mundo.</summary>
    public static void BuildSparkles(GameObject target, Material material)
    {
        var sparkles = target.AddComponent<ParticleSystem>();

        // Each sparkle lives 0.8 to 1.4 seconds, so at 14 per second about 11 to 20 are alive,
        // within the 40 limit.
        var main = sparkles.main;
        main.loop = true;
        main.playOnAwake = true;
        main.duration = 2f;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.8f, 1.4f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.05f, 0.2f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.012f, 0.03f);
        main.startColor = new ParticleSystem.MinMaxGradient(new Color(1f, 0.95f, 0.6f, 1f), new Color(1f, 0.75f, 0.2f, 1f));
        main.startRotation = new ParticleSystem.MinMaxCurve(0f, Mathf.PI);
        main.gravityModifier = new ParticleSystem.MinMaxCurve(-0.02f); // suben despacito en vez de caer
        main.maxParticles = 40;
        // World space leaves emitted sparkles behind as the token moves. Shape scaling lets the
        // emitter sphere follow the token's scale without resizing the particles.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.scalingMode = ParticleSystemScalingMode.Shape;

        var emission = sparkles.emission;
        // Emission starts off: the system plays on awake but emits nothing until emission is
        // enabled.
        emission.enabled = false;
        emission.rateOverTime = new ParticleSystem.MinMaxCurve(14f);

        var shape = sparkles.shape;
        shape.enabled = true;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.12f;

        var colorOverLifetime = sparkles.colorOverLifetime;
        colorOverLifetime.enabled = true;
        var fade = new Gradient();
        // Alpha rises from 0 to 1 over the first 20% of a sparkle's life, then falls back to 0 at
        // the end.
        fade.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 0.2f), new GradientAlphaKey(0f, 1f) });
        colorOverLifetime.color = new ParticleSystem.MinMaxGradient(fade);

        // AddComponent<ParticleSystem> also adds a ParticleSystemRenderer, which is why it can be
        // fetched here.
        var particleRenderer = target.GetComponent<ParticleSystemRenderer>();
        particleRenderer.sharedMaterial = material;
        particleRenderer.renderMode = ParticleSystemRenderMode.Billboard;
        particleRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        particleRenderer.receiveShadows = false;
    }

    /// <summary>Textura dorada de 4x4.</summary>
    private static Texture2D BuildTexture()
    {
        var texture = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, true);
        texture.name = "Token Pirata";
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.hideFlags = HideFlags.HideAndDontSave;

        Color[] pixels = new Color[TextureSize * TextureSize];
        for (int y = 0; y < TextureSize; y++)
        {
            for (int x = 0; x < TextureSize; x++)
            {
                // Maps each pixel centre into -1..1: x = 0 gives (0.5 / 4) * 2 - 1 = -0.75, and x
                // = 3 gives 0.75.
                Vector2 uv = new Vector2((x + 0.5f) / TextureSize * 2f - 1f, (y + 0.5f) / TextureSize * 2f - 1f);
                pixels[y * TextureSize + x] = Shade(uv);
            }
        }

        texture.SetPixels(pixels);
        // Apply(true, true) rebuilds the mipmaps and then drops the CPU-side copy, leaving the
        // texture non-readable.
        texture.Apply(true, true);
        return texture;
    }

    /// <summary>
    /// Returns Gold for every coordinate, so the whole texture is one uniform colour.
    /// </summary>
    private static Color Shade(Vector2 p)
    {
        // Oro liso
        return Gold;
    }
}
