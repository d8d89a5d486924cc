/*
 * Gives dialog buttons parameterless methods that pass on to the injected FacebookService: login
 * tagged "FarmersDialog", logout and app invite.
 */
using UnityEngine;
using Facebook.Unity;

using UniRx;
using Zenject;

public class FacebookManager : MonoBehaviour {
    //
    //Methods called by dialogs
    //

    [Inject]
    private FacebookService facebook;

    public void LoginFromFarmersDialog(){
        facebook.LoginToFacebook("FarmersDialog");
    }

    public void Logout(){
        facebook.OnLogOut();
    }

    public void SendAppInvite(){
        facebook.SendAppInvite();
    }
}
