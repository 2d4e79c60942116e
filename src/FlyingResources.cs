using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasRenderer), typeof(ParticleSystem))]
public class FlyingResources : MaskableGraphic
{
    [SerializeField]
    private ParticleSystem particleSys;

    private RectTransform particleParent;

    private Vector3 targetPos;
    private Vector4 _uv = Vector4.zero;

    private Texture particleTexture;
    private Vector4 particleUV = new Vector4(0, 0, 1, 1);
    private ParticleSystem.MainModule main;

    private ParticleSystem.Particle[] particles;
    private int particleCount = 0;

    [SerializeField]
    public override Texture mainTexture
    {
        get
        {
            return particleTexture;
        }
    }

    // Time a "Way" needs to fly to the resource bar (the lower the faster).
    public float Waytime = 0.05F;

    // The max speed a "Way" can move.
    public float MaxSpeed = 1250F;

    private bool ready;
    private Vector3[] startPositions;
    private Vector3[] shiftedTargets;

    // High velocity causes a high increase of the effect.
    // So reset them after spawning.
    private Vector3[] currentVelocities;

    private float particleSpeed;

    // Hidde a few vertexes when the fly to destination.
    private float thresholdDistance;

    public float DestructionTime = 3;

    private Color32 fadeColor = new Color32(255, 255, 255, 255);

    public void SetParticleEffect(Vector3 startPosition, Vector3 targetPosition, int resourceId, short amount, bool fromUI = false)
    {
        //Note: startPosition has to be a screenspace position
        if (!fromUI)
            transform.position = Camera.main.WorldToScreenPoint(startPosition);
        else
            transform.position = startPosition;

        // Ids 0 to 3 take the target as a screen position already; other ids are converted from
        // world space first. Either way the target is kept relative to this object.
        if (resourceId <= 3)
            targetPos = targetPosition - transform.position;
        else
            targetPos = Camera.main.WorldToScreenPoint(targetPosition) - transform.position;

        // Divides by the root canvas scale so the offset matches the particles' local space.
        targetPos /= (GUIRoot.scale);

        // Amounts above 500 become 50 (500 * 0.1), so a large gain shows 50 particles rather than
        // 500 or more.
        if (amount > 500)
        {
            amount = 500;
            amount = (short)(amount * 0.1f);
        }

        // Bands thin out the particle count: 120 gives 8, 70 gives 7, 40 gives 8, and 30 or less
        // stays as given.
        if (amount > 100)
            amount /= 15;
        else if (amount > 60)
            amount /= 9;
        else if (amount > 30)
            amount /= 5;

        GetComponent<ParticleSystemRenderer>().material = CachedResources.Load("UI/World Space/ResourceMaterials/Resource_" + resourceId) as Material;
        // The material is loaded twice; only this second copy is checked for null, and only its
        // texture feeds mainTexture, falling back to the missing icon.
        Material tempMaterial = CachedResources.Load("UI/World Space/ResourceMaterials/Resource_" + resourceId) as Material;

        if (tempMaterial == null)
            tempMaterial = CachedResources.Load<Material>("UI/World Space/ResourceMaterials/Resource_MissingIcon");

        particleTexture = tempMaterial.mainTexture;

        // Update waits until the live count reaches this value before fixing start positions, so a
        // zero amount or a system that never reaches the cap never starts the flight.
        main.maxParticles = amount;
        particleSys.Play();
        // Only ids 0, 2 and 3 play a sound; every other id flies silently.
        switch (resourceId)
        {
            case 0:
                SoundManager.PlayUISound("flying_coins", 1);
                break;
            case 2:
                SoundManager.PlayUISound("flying_stars", 1);
                break;
            case 3:
                SoundManager.PlayUISound("flying_aliens", 1);
                break;
        }
    }
    protected override void Awake()
    {

        // Needs a tagged "ParticleParent" RectTransform in the scene, or this throws in Awake.
        particleParent = GameObject.FindGameObjectWithTag("ParticleParent").GetComponent<RectTransform>();
        gameObject.transform.SetParent(particleParent);

        GetComponent<RectTransform>().localScale = Vector3.one;

        main = particleSys.main;
        // Particles within 7.5% of the parent's height from their target fade and shrink.
        thresholdDistance = particleParent.rect.size.y * 0.075f;
    }


    /// <summary>
    /// Builds one quad per particle from the copied particle array, so the system renders through
    /// this UI graphic and obeys masking.
    /// </summary>
    protected override void OnPopulateMesh(VertexHelper vertexHelper)
    {
        vertexHelper.Clear();
        float inverseLerp;
        // Iterate through current particles
        for (int i = 0; i < particleCount; i++)
        {
            float size = particles[i].GetCurrentSize(particleSys) * 0.5f;

            quad[0] = UIVertex.simpleVert;
            quad[0].uv0 = new Vector2(particleUV.x, particleUV.y);

            quad[1] = UIVertex.simpleVert;
            quad[1].uv0 = new Vector2(particleUV.x, particleUV.w);

            quad[2] = UIVertex.simpleVert;
            quad[2].uv0 = new Vector2(particleUV.z, particleUV.w);

            quad[3] = UIVertex.simpleVert;
            quad[3].uv0 = new Vector2(particleUV.z, particleUV.y);

            // Before start positions are fixed, each particle fades toward the shared target;
            // afterwards it fades toward its own offset target.
            if (shiftedTargets == null)
            {
                float distance;
                if ((distance = Vector2.Distance(particles[i].position,targetPos)) < thresholdDistance)
                {
                    // Alpha and size scale with distance: at half the threshold alpha is 127 and
                    // the quad is half size, and at the target it disappears.
                    inverseLerp = Mathf.InverseLerp(0, thresholdDistance, distance);
                    fadeColor.a = (byte)(inverseLerp * 255);

                    quad[0].color = fadeColor;
                    quad[1].color = fadeColor;
                    quad[2].color = fadeColor;
                    quad[3].color = fadeColor;

                    size *= inverseLerp;
                }
            }
            else
            {
                float distance;
                if ((distance = Vector2.Distance(particles[i].position, shiftedTargets[i])) < thresholdDistance)
                {
                    inverseLerp = Mathf.InverseLerp(0, thresholdDistance, distance);
                    fadeColor.a = (byte)(inverseLerp * 255);

                    quad[0].color = fadeColor;
                    quad[1].color = fadeColor;
                    quad[2].color = fadeColor;
                    quad[3].color = fadeColor;

                    size *= inverseLerp;
                }
            }
            // Size was halved above, so these corners span the particle's full size around its
            // center.
            Vector2 bottomLeft = new Vector2(particles[i].position.x - size, particles[i].position.y - size);
            Vector2 topRight = new Vector2(particles[i].position.x + size, particles[i].position.y + size);

            quad[0].position = new Vector2(bottomLeft.x, bottomLeft.y);
            quad[1].position = new Vector2(bottomLeft.x, topRight.y);
            quad[2].position = new Vector2(topRight.x, topRight.y);
            quad[3].position = new Vector2(topRight.x, bottomLeft.y);

            vertexHelper.AddUIVertexQuad(quad);
        }

    }

    // Set position properties and the target properties
    private void SetParticleStartPositions()
    {
        startPositions = new Vector3[particles.Length];
        shiftedTargets = new Vector3[particles.Length];
        currentVelocities = new Vector3[particles.Length];

        for (int i = 0; i < particles.Length; i++)
        {
            startPositions[i] = particles[i].position;
            // A random offset of up to 30 units, flattened to the plane, spreads the arrivals so
            // particles don't stack on one point.
            Vector3 deviation = UnityEngine.Random.insideUnitSphere * 30;
            deviation.z = 0;
            shiftedTargets[i] = targetPos + deviation;
            // Seeds SmoothDamp with the spawn velocity; a fast spawn makes the particles overshoot
            // noticeably.
            currentVelocities[i] = particles[i].velocity;
        }



        ready = true;
    }

    private UIVertex[] quad = new UIVertex[4];

    private float time;
  

    private void Update()
    {

        // One timer covers both the 0.5 s spawn wait and the DestructionTime lifetime.
        time += Time.deltaTime;

        if (ready)
        {
            // Iterate through all current particles
            for (int i = 0; i < particleCount; i++)
            {
                // Moves each particle toward its own target, capped by MaxSpeed, and writes the
                // result back to the system below.
                particles[i].position = Vector3.SmoothDamp(particles[i].position, shiftedTargets[i],
                           ref currentVelocities[i], Waytime, MaxSpeed);

            }

            if (particleSys != null && particles != null)
            {
                // Passes particles.Length, so particles that died since the snapshot come back.
                particleSys.SetParticles(particles, particles.Length);
            }

            // Last: Destroy the resource effect.
            // The client can also override the given time (e.g. after receiving order gain response).
            if (time > DestructionTime)
                Destroy(gameObject);
        }

        // Note: At the beginning, we load the current particle system's particles with 
        // its current options. With this, we have the full version of the current particle's 
        // object positions. We need to anchor the start positions of the current particle system,
        // because the alignData is changing on every frame and we will not gain normalized
        // adaptive position calculations. We also don't want to use PreAlign.ViewerFixed because
        // the client can adapt the rect transform when changing the resolution and this would also
        // affect the particle system's start position -> So fix it by using particles positions.
        else if (main.maxParticles == particleCount && time > 0.5f)
            SetParticleStartPositions();

        else
        {
            // Note: By using the method GetParticles, the particleSystem will fastforward, but in the next
            // following frame, the particle will play once, because we need to set the right properties
            // to the particles (as the startPosition). For having a sexy particle system, we need to
            // display the particle system as first in the following line and THEN fix the position!!
            particles = new ParticleSystem.Particle[particleSys.particleCount];
            // A fresh snapshot every frame until the count is full; particleCount drives the
            // drawing loop in the meantime.
            particleCount = particleSys.GetParticles(particles);
        }

        // Uses unscaled time so the effect keeps moving while the game's time scale is paused or
        // slowed.
        particleSys.Simulate(Time.unscaledDeltaTime, false, false);

        // Marks the mesh dirty so OnPopulateMesh rebuilds the quads every frame.
        SetAllDirty();
    }
}
