using UnityEngine;
using Zenject;
using UnityEngine.UI;
using UniRx;
using System;

/// <summary>
/// One inbox row. Opening it plays the animation and reports the gift to GiftingService, which
/// blocks other input while this runs.
/// </summary>
public class GiftMenuItem : MonoBehaviour {
    [Inject] 
    private FacebookService facebook;
    [Inject] 
    private GameService game;
    [Inject] 
    private LocalizationService loc;
    [Inject] 
    private GiftingService gifting;
    [Inject] 
    private TimeService timeService;

    public int SeedParticleAmount = 10;

    public Animator Animator;
    public bool Opening;
    public bool FailedToOpen;
    public Text Name;
    public Image ProfilePicture;
    public Transform SlerpTransform;

    public Gift Gift;
    private SlerpManager m_slerpManager;
    private bool m_openingAll;
    private Texture2D m_ProfilePicTex;

    public void Setup(Gift g, SlerpManager slerp) {
        Gift = g;
        m_slerpManager = slerp;
        // These flags are reset because a row may be set up again for another gift.
        m_openingAll = false;
        Opening = false;
        FailedToOpen = false;

        if (Gift.SenderType != GiftSenderType.Dev) {
            Name.text = g.FromName;
            // Profile pictures are read from disk by sender ID, and only a 120 by 120 texture
            // becomes the sprite. Any other size leaves the current sprite in place. A picture
            // loaded for an earlier gift is destroyed first.
            if (m_ProfilePicTex != null) {
                UnityEngine.Object.Destroy(m_ProfilePicTex);
            }
            m_ProfilePicTex = SaveLoad.LoadPNGAsTexture2D(g.FromID + ".png", 120, 120);
            if (m_ProfilePicTex != null) {
                if (m_ProfilePicTex.height == 120 && m_ProfilePicTex.width == 120) {
                    ProfilePicture.sprite = Sprite.Create(m_ProfilePicTex, new Rect(0f, 0f, 120f, 120f), new Vector2(0.5f, 0.5f));
                }
            }
        }
    }

    /// <summary>
    /// Starts the “Open all” process, or “Open” for the last gift
    /// </summary>
    public void OpenAll() {
        m_openingAll = true;
        Open(GiftOpenType.OpenAll);
    }

    /// <summary>
    /// Starts the “Open” process for a given gift
    /// </summary>
    public void OpenOne() {
        m_openingAll = false;
        Open(GiftOpenType.OpenOne);
    }


    private void Open(GiftOpenType openType) {
        Opening = true;
        // BlockingState is set before any branch. Every path must clear it: on error, at the end
        // of the animation, or through the gift-back flow.
        gifting.BlockingState.Value = true;

		if (Gift.SenderType == GiftSenderType.Dev) {
            Animator.SetTrigger("ShakeGift");
            // Dev gifts skip Facebook and open after a fixed 1.5 second shake.
            Observable.Return(true)
                .Delay(TimeSpan.FromSeconds(1.5))
                .Take(1)
                .Subscribe(_ => {
			        GiveReward(openType);
                })
                .AddTo(this); //Automatically dispose
		}
		else {
			if (!game.InternetConnectionAvailable.Value) {
                ErrorInConsumingGift();
			} else {
				Animator.SetTrigger("ShakeGift");
                // The subscription is made before ConsumeGifts, so a result that fires right away
                // is not missed. Skip(1) drops the value the stream already holds.
                facebook.GiftsConsumed
                    .Skip(1)
					.Take(1)
					.Subscribe(success => {
                        //First time firing update will always be the default value. This is to bypass that.
						if (success) {
							GiveReward(openType);
						} else {
                            ErrorInConsumingGift();
						}
					})
					.AddTo(this);

				facebook.ConsumeGifts(Gift.GiftIDs);
			}
		}
    }

    private void GiveReward(GiftOpenType openType) {
        // All three time reward types share the time-gift opening animation.
        if (Gift.data.reward.Type == RewardType.addToTime || Gift.data.reward.Type == RewardType.addToHours || Gift.data.reward.Type == RewardType.addToDays) {
            Animator.SetTrigger("OpenTimeGift");
        } else {
            Animator.SetTrigger("OpenGift");
        }

        gifting.GiftOpened.Value = new GiftOpened { Gift = Gift, OpenType = openType, ReceivedIn = "Inbox", SlerpTransform = SlerpTransform};
    }

    private void ErrorInConsumingGift() {
        Animator.SetTrigger("Normal");
        if (!game.InternetConnectionAvailable.Value) {
            game.UI.MakeNotificationBannerObject(loc.Text("mailbox.ListItem.NoNetwork.Desc"));
        }
        // When opening all, the block is kept and left to the open-all flow to clear.
        if (!m_openingAll) {
            gifting.BlockingState.Value = false;
        }
        Opening = false;
        FailedToOpen = true;
    }

    public void AnimationEndCallback() {
        if (!m_openingAll) {
            FriendFarmer ff;
            // The gift-back flow is only started once the sender's cooldown has passed, or in a
            // debug build. In every other case the block is cleared here.
            if (Gift.SenderType != GiftSenderType.Dev && game.Player.FriendFarmers.TryGetValue(Gift.FromID, out ff)) {
                // GiftTimeStamp is compared as raw ticks against the current UTC time.
                TimeSpan ts = new TimeSpan(timeService.NowUTC().Ticks - ff.GiftTimeStamp);
                if (ts.TotalSeconds >= game.settings.GiftSendCooldown || game.settings.DebugBuild) {
                    gifting.GiftBack(Gift.FromID, GiftSendType.ReciprocatedFromOpenOne);
                } else {
                    gifting.BlockingState.Value = false;
                }
            } else {
                gifting.BlockingState.Value = false;
            }
        }

        Opening = false;

        //Destroy the profile picture we loaded from disk.
        if (m_ProfilePicTex != null) {
            UnityEngine.Object.Destroy(m_ProfilePicTex);
        }

        // ForceNotify makes the event fire even when the same sender's gift was just opened.
        gifting.GiftOpenedFromID.SetValueAndForceNotify(Gift.FromID);
    }

    void OnDestroy() {
        // A row removed without being opened still frees the picture it loaded.
        if (m_ProfilePicTex != null) {
            UnityEngine.Object.Destroy(m_ProfilePicTex);
        }
    }
}
