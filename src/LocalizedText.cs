using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// A label whose Text shows the localized text of key. It is filled when injected, before any
/// Start, so a SetText from another component's Start is not overwritten.
/// </summary>
public class LocalizedText : MonoBehaviour
{
    public string key;

    [Inject]
    private LocalizationService localization;

    [Inject]
    void Init()
    {
        // A label without a key yet gets its text from a later SetText.
        if (!string.IsNullOrEmpty(key))
        {
            SetText(key, new object[0]);
        }
    }

    public void SetText(string key, object[] args)
    {
        this.key = key;
        GetComponent<Text>().text = localization.Text(key, args);
    }
}
