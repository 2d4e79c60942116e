using UnityEngine;

/// <summary>
/// Sits on the present crate and switches its particle effect, which shows that presents are
/// waiting.
/// </summary>
public class CrateParticles : MonoBehaviour
{
    static CrateParticles instance;

    public GameObject Particles;

    void Awake()
    {
        instance = this;
    }

    public static void SetParticles(bool on)
    {
        // Presents can arrive before the island and its crate exist.
        if (instance == null)
        {
            return;
        }

        instance.Particles.SetActive(on);
    }
}
