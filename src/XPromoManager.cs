/*
 * Opens the page through the Facebook app link when that app is installed, otherwise opens the
 * page address from the game settings.
 */
using UnityEngine;
using Zenject;

public class XPromoManager : MonoBehaviour
{
    [Inject]
    GameService game;

    public void GotoFBPage()
    {
        string appURL = "fb://page/000000000000000";

        if (FBAppStatusPlugin.FBAppStatus.isFBAppInstalled())
        {
            XPromoPlugin.openURL(appURL);
        }
        else {
            XPromoPlugin.openURL(game.settings.FacebookPage);
        }
    }
}
