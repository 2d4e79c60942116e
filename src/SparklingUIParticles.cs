/*
 * Draws the particles of a ParticleSystem as quads inside the UI, so they take part in canvas
 * layout and masking. Update advances the system with unscaled time, so it keeps moving when
 * Time.timeScale is 0, and marks the graphic dirty, which makes the canvas call OnPopulateMesh to
 * rebuild one quad per live particle. ExecuteInEditMode lets this also run in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasRenderer))]
[RequireComponent(typeof(ParticleSystem))]
public class SparklingUIParticles : MaskableGraphic
{
    [SerializeField]
    private ParticleSystem particleSys;
    private int particleCount;
    private ParticleSystem.Particle[] particles;
    private Vector4 particleUV = new Vector4(0, 0, 1, 1);
    private UIVertex[] quad = new UIVertex[4];
    private Texture particleTexture;
    /// <summary>
    /// Looked up from the particle renderer's shared material on first use and cached, so later
    /// material changes are not picked up.
    /// </summary>
    public override Texture mainTexture
    {
        get
        {
            if (particleTexture == null && particleSys != null)
            {
                ParticleSystemRenderer psRenderer = particleSys.GetComponent<ParticleSystemRenderer>();
                if (psRenderer != null && psRenderer.sharedMaterial != null)
                {
                    particleTexture = psRenderer.sharedMaterial.mainTexture;
                }
            }
            return particleTexture;
        }
    }

    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        vertexHelper.Clear();

        if (particleSys == null)
        {
            return;
        }

        // Sized to the live particle count; GetParticles returns how many it filled.
        particles = new ParticleSystem.Particle[particleSys.particleCount];
        particleCount = particleSys.GetParticles(particles);

        for (int i = 0; i < particleCount; ++i)
        {


            // Only the x and y halves are used; depth is ignored.
            Vector3 halfSize = particles[i].GetCurrentSize3D(particleSys) * 0.5f;


            // UVs span the whole texture, with corners ordered bottom-left, top-left, top-right,
            // bottom-right to match the positions below.
            quad[0] = UIVertex.simpleVert;
            quad[0].uv0 = new Vector2(particleUV.x, particleUV.y);
            quad[1] = UIVertex.simpleVert;
            quad[1].uv0 = new Vector2(particleUV.x, particleUV.w);
            quad[2] = UIVertex.simpleVert;
            quad[2].uv0 = new Vector2(particleUV.z, particleUV.w);
            quad[3] = UIVertex.simpleVert;
            quad[3].uv0 = new Vector2(particleUV.z, particleUV.y);


            // Particle positions are used unchanged as vertex positions in the graphic's local
            // space.
            Vector2 corner1 = new Vector2(particles[i].position.x - halfSize.x, particles[i].position.y - halfSize.y);
            Vector2 corner2 = new Vector2(particles[i].position.x + halfSize.x, particles[i].position.y + halfSize.y);

            quad[0].position = new Vector2(corner1.x, corner1.y);
            quad[1].position = new Vector2(corner1.x, corner2.y);
            quad[2].position = new Vector2(corner2.x, corner2.y);
            quad[3].position = new Vector2(corner2.x, corner1.y);

            quad[0].color = particles[i].GetCurrentColor(particleSys);
            quad[1].color = particles[i].GetCurrentColor(particleSys);
            quad[2].color = particles[i].GetCurrentColor(particleSys);
            quad[3].color = particles[i].GetCurrentColor(particleSys);

            vertexHelper.AddUIVertexQuad(quad);
        }
    }

    void Update()
    {
        // Advances by unscaled frame time without restarting the system or simulating its
        // children.
        particleSys.Simulate(Time.unscaledDeltaTime, false, false);
        // Forces a mesh rebuild each frame, so the particles are redrawn as they move.
        SetAllDirty();
    }
}
