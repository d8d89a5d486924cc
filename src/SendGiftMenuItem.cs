/*
 * One friend row in the send gift list. Setup shows the friend's name and cached profile picture.
 * Gift raises the gifting block, sends through Facebook, and waits for the next result on
 * GiftsSent. On success it plays the opening animation and records the send; on failure it lifts
 * the block. AnimationEndCallback lifts the block and announces the recipient.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SendGiftMenuItem : MonoBehaviour
{
	[Inject]
	private FacebookService facebook;
	[Inject]
	private GameService game;
	[Inject]
	private LocalizationService loc;
	[Inject]
	private GiftingService gifting;

	public Text Name;
	public Image ProfilePicture;
	public Animator Animator;
	public Gift GiftItm;
	public Texture2D m_ProfilePicTex;

	public void Setup( Gift g )
	{
		GiftItm = g;
		Name.text = g.ToName;

		// A picture loaded for an earlier friend is destroyed before the next one is read.
		if (m_ProfilePicTex != null)
			Destroy(m_ProfilePicTex);
		m_ProfilePicTex = SaveLoad.LoadPNGAsTexture2D(g.ToID + ".png", 120, 120);
		// Only a 120 by 120 texture is used; otherwise the sprite keeps its previous picture.
		if (m_ProfilePicTex != null && m_ProfilePicTex.height == 120 && m_ProfilePicTex.width == 120)
		{
			ProfilePicture.sprite = Sprite.Create(m_ProfilePicTex, new Rect(0f, 0f, 120, 120), new Vector2(0.5f, 0.5f));
		}
	}

	public void Gift()
	{
		// While BlockingState is set, SessionStartService holds back its session popups.
		gifting.BlockingState.Value = true;
		if( !game.InternetConnectionAvailable.Value)
		{
			ErrorInSendingGift();
			return;
		}
		// Skip(1) drops the first value delivered after subscribing, and Take(1) keeps the next
		// one. The subscription is made before the send so its result is not missed.
		facebook.GiftsSent.Skip(1).Take(1).Subscribe( success =>
		{
			if( success)
			{
				GiftSent(GiftSendType.SendToOne);
			}
			else
			{
				ErrorInSendingGift();
			}
		}).AddTo( this );
		gifting.SendGiftsFB( GiftItm.ToID );
	}

	public void GiftSent(GiftSendType sendType)
	{
		if (sendType == GiftSendType.SendToOne)
		{
			game.UI.MakeNotificationBannerObject(loc.Text("mailbox.ListItem.SentAFreeGift"));
		}
		Animator.SetTrigger("OpenGift");

		gifting.GiftSentToPlayer(GiftItm.ToID);
		gifting.GiftSent.Value = new GiftSent(sendType, "FromMole");
	}

	private void ErrorInSendingGift()
	{
		// A banner appears only when offline. A failure while online just lifts the block.
		if( !game.InternetConnectionAvailable.Value)
		{
			game.UI.MakeNotificationBannerObject(loc.Text("mailbox.ListItem.NoNetwork.Desc"));
		}
		gifting.BlockingState.Value = false;
	}

	public void AnimationEndCallback()
	{
		gifting.BlockingState.Value = false;
		if (m_ProfilePicTex != null)
			Destroy(m_ProfilePicTex);

		// Force-notify makes subscribers hear repeat sends to the same ID.
		gifting.GiftSentToID.SetValueAndForceNotify(GiftItm.ToID);
	}

	void OnDestroy()
	{
		// A row removed without a send, when the list is rebuilt or cleared, still frees its picture.
		if (m_ProfilePicTex != null)
			Destroy(m_ProfilePicTex);
	}
}
