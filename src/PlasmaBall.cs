using System.Collections;
using UnityEngine;

/// <summary>
/// Glowing ball of a summon. The end of its "spawn" animation starts the SpawnFellie stage of
/// FellieEnclosure's summon and the end of its "merge" animation the MergingComplete stage, for
/// the creature FellieManager is spawning. The animations are timed here with animationDuration.
/// </summary>
public class PlasmaBall : MonoBehaviour
{
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private ParticleSystem smallExplosion;
    [SerializeField]
    private float animationDuration = 1f;

    /// <summary>
    /// Shows the ball, which may have been spawned hidden, in the given colour.
    /// </summary>
    public void Initialize(Color color)
    {
        gameObject.SetActive(true);
        foreach (Renderer ballRenderer in GetComponentsInChildren<Renderer>())
        {
            ballRenderer.material.color = color;
        }
    }

    public void SetAnimatorTrigger(string trigger)
    {
        animator.SetTrigger(trigger);
        if (trigger == "spawn")
        {
            StartCoroutine(ContinueSummonAfterAnimation(FellieEnclosure.FellieSpawnSequenceState.SpawnFellie));
        }
        else if (trigger == "merge")
        {
            StartCoroutine(ContinueSummonAfterAnimation(FellieEnclosure.FellieSpawnSequenceState.MergingComplete));
        }
    }

    public void ExplodeSmall()
    {
        smallExplosion.Play();
    }

    private IEnumerator ContinueSummonAfterAnimation(FellieEnclosure.FellieSpawnSequenceState nextState)
    {
        yield return new WaitForSeconds(animationDuration);
        FellieData fellie = FellieManager.CurrentFellieSpawning;
        FellieManager.ActivateEnclosureAndSpawnFellie(fellie.EnclosureID, fellie, nextState, false);
    }
}
