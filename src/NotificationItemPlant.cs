/*
 * Shows a notification text and plays the passed clip, else Clips or Clip. It also moves an
 * optional plot image under PlotImgNode, keeping the image's local transform.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotificationItemPlant : MonoBehaviour {
    public Text NotificationText;
    public Transform PlotImgNode;
    public DynamicClip Clip;
    public RandomClip Clips;

    public void SetupNotification(string st, Playable clip = null, GameObject plotImg = null) {
        NotificationText.text = st;
        var c = clip != null ? clip : this.Clips != null ? this.Clips : (Playable)this.Clip;
        c.Play();

        if(plotImg != null)
            plotImg.transform.SetParent(PlotImgNode, false);
    }
}
