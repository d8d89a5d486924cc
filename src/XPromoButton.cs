/*
 * Shows itself only while the cross-promotion service's current app equals its configured code. On
 * press it opens that app if it is installed, or a promo popup if not, then advances the service
 * to the next app. The install check runs once at start and again on every application pause
 * event.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public class XPromoButton : MonoBehaviour
{
    [Inject]
    private XPromoService xPromoService;

    [Tooltip("Either 'FA', 'BA', 'CA' or 'SA'")]
    [SerializeField]
    string m_xpromoApp;

    [SerializeField]
    private UIManager uiManager;

    bool m_isInstalled;

    [Inject]
    private void Init()
    {
        xPromoService.ChangeApp.Select(app => app == m_xpromoApp)
                               .SubscribeToActive(gameObject)
                               .AddTo(this);
    }

    void Start()
    {
        Observable.EveryApplicationPause()
            .StartWith(false)
            .Subscribe(_ => m_isInstalled = XPromoPlugin.checkForExternalApp(m_xpromoApp))
            .AddTo(this);

    }

    void show(bool show)
    {
        gameObject.SetActive(show);
    }

    public void OnButton()
    {
        if(m_isInstalled)
            XPromoPlugin.openAppOnDevice(m_xpromoApp);
        else {
            uiManager.OpenXpromoPopup(m_xpromoApp);
        }
        xPromoService.SetNextXPromoApp();
    }
}
