/*
 * Shows a notification text and plays the passed clip if one is given, else Clips when it is
 * assigned, else Clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationItem : MonoBehaviour {
    public Text NotificationText;
    public DynamicClip Clip;
    public RandomClip Clips;

    public void SetupNotification(string st, Playable clip = null) {
        NotificationText.text = st;
        var c = clip != null ? clip : this.Clips != null ? this.Clips : (Playable)this.Clip;
        c.Play();
    }
}
