using UnityEngine;

namespace TokenPirata;

/// <summary>
/// Efectos locales del token. Mientras esta quieto y <c>Efectos</c> esta activo, la moneda flota y
/// gira, el rayo se ve y salen chispas; agarrado o en movimiento todo se apaga y la moneda vuelve a
/// su pose de reposo. La primera vez que alguien lo agarra muestra el aviso (una vez por token).
/// </summary>
internal class TokenEffects : MonoBehaviour
{
    private const float BobHeight = 0.03f;  // sube y baja 3 cm
    private const float BobSpeed = 2f;      // radianes por segundo
    private const float SpinSpeed = 90f;    // grados por segundo, sobre la vertical
    private const float StillSpeed = 0.05f; // por debajo de 5 cm/s el token cuenta como quieto

    private Transform _coin;
    private GameObject _beam;
    private ParticleSystem _sparkles;
    private PhysGrabObject _grab;
    private Rigidbody _body;
    private Vector3 _restPosition;
    private Quaternion _restRotation;
    private float _phase;
    private bool _announced;

    private void Awake()
    {
        // The beam and sparkles are missing when no effect shader was found.
        _coin = transform.Find("Token Pirata Visual");
        _beam = transform.Find("Token Pirata Beam")?.gameObject;
        _sparkles = transform.Find("Token Pirata Sparkles")?.GetComponent<ParticleSystem>();
        _grab = GetComponent<PhysGrabObject>();
        _body = GetComponent<Rigidbody>();
        _restPosition = _coin.localPosition;
        _restRotation = _coin.localRotation;
    }

    private void Update()
    {
        bool grabbed = _grab != null && _grab.grabbed;
        if (grabbed && !_announced)
        {
            _announced = true;
            if (Plugin.AnnounceGrab.Value)
                TokenHud.Show();
        }

        bool still = Plugin.Effects.Value && !grabbed && (_body == null || _body.velocity.magnitude < StillSpeed);
        if (still)
        {
            _phase += Time.deltaTime;
            _coin.localPosition = _restPosition + Vector3.up * (Mathf.Sin(_phase * BobSpeed) * BobHeight);
            _coin.localRotation = Quaternion.AngleAxis(_phase * SpinSpeed, Vector3.up) * _restRotation;
        }
        else
        {
            _phase = 0f;
            _coin.localPosition = _restPosition;
            _coin.localRotation = _restRotation;
        }

        if (_beam != null)
            _beam.SetActive(still);
        if (_sparkles != null)
        {
            var emission = _sparkles.emission;
            emission.enabled = still;
        }
    }
}
