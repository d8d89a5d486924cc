using UniRx;
using UnityEngine;

/// <summary>
/// The shoebox opening animation. Its animation events call PlayPieceSound and ShowEndState,
/// which raise the two flags GachaBoxManager waits for; the flags drop again whenever the
/// sequence is shown or hidden, so each opening waits for its own events.
/// </summary>
public class GachaOpeningSequence : MonoBehaviour
{
    public ReactiveProperty<bool> PlayPieceSoundClip = new ReactiveProperty<bool>(false);
    public ReactiveProperty<bool> ShowGachaEndState = new ReactiveProperty<bool>(false);

    void OnEnable()
    {
        resetStates();
    }

    void OnDisable()
    {
        resetStates();
    }

    // Animation event.
    public void PlayPieceSound()
    {
        PlayPieceSoundClip.Value = true;
    }

    // Animation event.
    public void ShowEndState()
    {
        ShowGachaEndState.Value = true;
    }

    private void resetStates()
    {
        PlayPieceSoundClip.Value = false;
        ShowGachaEndState.Value = false;
    }
}
