using UnityEngine;

namespace TokenPirata;

/// <summary>
/// Aviso en pantalla "YOU FOUND PIRATE SHOP ACCESS" con su sonido. Un solo objeto oculto por
/// sesion que sobrevive a los cambios de escena; el sonido se genera por codigo, sin assets.
/// </summary>
internal class TokenHud : MonoBehaviour
{
    private const string Message = "YOU FOUND PIRATE SHOP ACCESS";
    private const float Duration = 4f;      // segundos en pantalla
    private const int SampleRate = 44100;

    private static TokenHud _instance;

    private AudioSource _audio;
    private AudioClip _chime;
    private float _hideAt;

    /// <summary>Runs once per session; later calls return at once.</summary>
    internal static void Load()
    {
        if (_instance != null)
            return;

        var hudObject = new GameObject("TokenPirata Hud");
        hudObject.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(hudObject);

        var hud = hudObject.AddComponent<TokenHud>();
        hud._audio = hudObject.AddComponent<AudioSource>();
        hud._chime = BuildChime();
        _instance = hud;
    }

    internal static void Show()
    {
        if (_instance == null)
            return;

        _instance._hideAt = Time.time + Duration;
        // Volume 0 means no sound at all.
        if (Plugin.HudVolume.Value > 0f)
            _instance._audio.PlayOneShot(_instance._chime, Plugin.HudVolume.Value);
    }

    private void OnGUI()
    {
        if (Time.time >= _hideAt)
            return;

        // Centrado cerca de la parte de arriba, TamanoAviso veces el ancho de la pantalla.
        float width = Screen.width * Plugin.HudSize.Value;
        float height = width / 8f;
        var style = new GUIStyle
        {
            fontSize = (int)(width / Message.Length * 1.6f),
            alignment = TextAnchor.MiddleCenter,
        };
        style.normal.textColor = TokenArt.Gold;
        GUI.Label(new Rect((Screen.width - width) / 2f, Screen.height * 0.1f, width, height), Message, style);
    }

    // Dos notas cortas (mi y la) de 0.25 s que se apagan poco a poco.
    private static AudioClip BuildChime()
    {
        int note = SampleRate / 4;
        var data = new float[note * 2];
        for (int i = 0; i < data.Length; i++)
        {
            float t = (float)i / SampleRate;
            float frequency = i < note ? 659.25f : 880f;
            float fade = 1f - (float)(i % note) / note;
            data[i] = Mathf.Sin(2f * Mathf.PI * frequency * t) * fade * 0.5f;
        }

        var clip = AudioClip.Create("Token Pirata Aviso", data.Length, 1, SampleRate, false);
        clip.SetData(data, 0);
        return clip;
    }
}
