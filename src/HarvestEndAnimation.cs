/*
 * Spawns 25 collect particles at random spots around a fixed point, playing the event sound with a
 * higher pitch on each spawn.
 */
using System.Collections;
using UnityEngine;
using Zenject;

public class HarvestEndAnimation : MonoBehaviour
{
    [Inject] protected readonly GameInstantiator instantiator;

    public HarvestManager HarvestManager;
    public HarvestPostEventUIAnim HarvestPostEventUIAnim;
    public GameObject CollectParticles;
    public DynamicAudioSource EventAudio;

    private float m_pitchIncrement = 0.25f;
    private int m_maxPitchIncrements = 10;

    public void AnimationStart()
    {
    }

    public void AnimationEnd()
    {
    }

    IEnumerator SpawnParticles()
    {
        // Each position lies within one unit of (1, 1, 1) in the horizontal plane. Pitch rises by
        // 0.25 per spawn and is capped at 2.5, 0.25 times 10, so it stops rising after ten steps
        // from a pitch of 0.
        for (int i = 0; i < 25; i++)
        {
            var rnd = Random.insideUnitCircle;
            var pos = new Vector3(1 + rnd.x, 1, 1 + rnd.y);
            instantiator.Instantiate(CollectParticles, pos, CollectParticles.transform.rotation);
            EventAudio.source.pitch = Mathf.Min(EventAudio.source.pitch + m_pitchIncrement, m_pitchIncrement * m_maxPitchIncrements);
            EventAudio.Play();
            // Spawns are spread out by a random wait of 0.01 to 0.1 seconds.
            yield return new WaitForSeconds(Random.Range(0.01f, 0.1f));
        }
        yield return null;
    }
}
