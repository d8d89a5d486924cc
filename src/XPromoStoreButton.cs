/*
 * On press, opens the attributed store page for the configured cross-promoted app code.
 */
using UnityEngine;
using UnityEngine.UI;

public class XPromoStoreButton : MonoBehaviour
{
    [Tooltip("Either 'FA', 'BA', 'CA' or 'SA'")]
    [SerializeField]
    string m_xpromoApp;

    public void OnButton()
    {
        XPromoPlugin.openAttributedAppStore(m_xpromoApp);
    }
}
