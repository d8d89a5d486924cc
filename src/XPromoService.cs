/*
 * Cycles through the promoted app codes from the settings and publishes the current one in
 * ChangeApp. It advances once on injection, then every XPromoDuration seconds, and callers such as
 * buttons can also advance it.
 */
using Zenject;
using UniRx;
using System;
using UnityEngine;

public class XPromoService
{
    [Inject]
    GameService game;

    [Inject(Id = "Root")]
    GameObject root;

    public ReactiveProperty<string> ChangeApp = new ReactiveProperty<string>(string.Empty);
    private int m_appIndex = -1;

    [Inject]
    private void Init()
    {
        SetNextXPromoApp();
        Observable.Interval(TimeSpan.FromSeconds(game.settings.XPromoDuration)).Subscribe(
            _ =>
            {
                SetNextXPromoApp();
            }
        ).AddTo(root);
    }

    public void SetNextXPromoApp()
    {
        var xpromo_apps = game.settings.XPromotedApps;
        if (xpromo_apps.Count > 0)
        {
            // The index starts at -1, so with three apps it yields 0, 1, 2, 0 and so on, while an
            // empty list publishes an empty string.
            m_appIndex = ++m_appIndex % xpromo_apps.Count;
            ChangeApp.Value = xpromo_apps[m_appIndex];
        }
        else
        {
            ChangeApp.Value = string.Empty;
        }
    }
}
