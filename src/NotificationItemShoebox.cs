/*
 * Sets the notification text and plays the given clip, falling back first to Clips and then to
 * Clip.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationItemShoebox : MonoBehaviour {
    public Text NotificationText;
    public DynamicClip Clip;
    public RandomClip Clips;

    public void SetupNotificationShoebox(string st, Playable clip = null) {
        NotificationText.text = st;
        var c = clip != null ? clip : this.Clips != null ? this.Clips : (Playable)this.Clip;
        c.Play();
    }
}
