/*
 * Hands out seasonal gift box card pieces on a cooldown. Start loads campaigns from the
 * "gachagifts" table, ticks the saved player timer down once a second while no piece is available,
 * and derives NextPieceAvailable from the timer reaching zero. When the session service allows a
 * gift, a piece is available and at least nine plots are unlocked, CheckForNewPiece finds the
 * campaign active now. It gives that campaign plot's next missing card piece through the gacha
 * service and restarts the timer from the campaign cooldown. SetTexts fills a popup with the
 * campaign title and a live countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class RudolfManager : MonoBehaviour
{
	[Inject]
	private GameService game;
	[Inject]
	private GachaService gacha;
	[Inject]
	private SessionStartService sessionStart;
	[Inject]
	private LocalizationService localization;
	[Inject]
	private TimeService timeService;

	public ReactiveProperty<bool> NextPieceAvailable = new ReactiveProperty<bool>();
	public List<GiftBoxCampaignData> CampaignData = new List<GiftBoxCampaignData>();

	string m_currentLocKey;

	private List<GiftBoxCampaignData> parseCampaignData()
	{
		// Skip(1) drops the header row. The columns are: 0 plot, 1 start, 2 end span, 3 cooldown
		// hours, 4 highest level, 5 localization key. ToList runs the query inside the try, so a
		// short row throws there and the whole list comes back empty, not just that row.
		IEnumerable<string[]> content = TSVParser.parser.parseResource( "gachagifts" ).Skip( 1 );
		try
		{
			return ( from line in content
				select new GiftBoxCampaignData( line[0],
											GiftBoxCampaignData.toCardLevel(line[4]),
											GiftBoxCampaignData.parseDateTime(line[1]),
											GiftBoxCampaignData.parseEndDate(line[1], line[2]),
											GiftBoxCampaignData.parseCooldown(line[3]),
											line[5]) ).ToList();
		}
		catch ( Exception e )
		{
			Debuggable.debug( this, "Error while parsing GiftBoxCampaignData. " + e.Message );
			return new List<GiftBoxCampaignData>();
		}
	}
		
	void Start()
	{
		CampaignData = parseCampaignData();

		// The lambdas read the NextPieceAvailable field on each tick, so they see the property
		// assigned below. The timer is clamped so it stops at 0.
		Observable.Interval(System.TimeSpan.FromSeconds(1.0))
			.Where(_ => !NextPieceAvailable.Value)
			.Select(_ => Mathf.Max(0f, game.Player.RudolfTimer.Value - 1f))
			.Subscribe( t => game.Player.RudolfTimer.Value = t)
			.AddTo(this);

		// DistinctUntilChanged means the property only changes when the timer crosses into or out
		// of zero.
		NextPieceAvailable = game.Player.RudolfTimer.Select( timer => timer == 0f).DistinctUntilChanged().ToReactiveProperty();

		// CanGiveGachaGift is force-notified on each new session number, so this check runs once
		// per session.
		sessionStart.CanGiveGachaGift
			.Where( canGive => canGive)
			.Where( _ => NextPieceAvailable.Value)
			.Where( _ => game.Player.MostPlotsUnlocked.Value >= 9)
			.Subscribe( _ =>
			{
				CheckForNewPiece();
			}).AddTo(this);

		// Lowers a timer saved under a longer cooldown so it never exceeds the current campaign's
		// cooldown.
		ClampTimerVsCurrentCampaign();
	}

	public void CheckForNewPiece()
	{
		Debug.Log("Checking for new gift campaign piece.");
		GiftBoxCampaignData campaign = GetCurrentCampaign();
		if( campaign == null)
		{
			return;
		}
		CardData cardData = GetCardDataForPlot(campaign.PlotName);
		if( cardData != null)
		{
			// When the card is already above the campaign's cap, no piece is given and the timer
			// is not restarted. When the plot has no card data, no piece is given but the timer
			// still restarts below.
			if( cardData.CardLevels.Value > campaign.HighestCardLevelToGive)
			{
				return;
			}
			m_currentLocKey = campaign.LocalizationKey;
			GiveNextPiece(cardData);

		}
		game.Player.RudolfTimer.Value = campaign.Cooldown;
		NextPieceAvailable.Value = false;
	}

	private CardData GetCardDataForPlot(string plotName)
	{
		CardData cardData = null;
		foreach( CardData cd in game.Player.CardDatas)
		{
			if( cd.IngredientName == plotName)
			{
				cardData = cd;
				break;
			}
		}
		return cardData;
	}

	private void ClampTimerVsCurrentCampaign()
	{
		GiftBoxCampaignData campaign = GetCurrentCampaign();
		if( campaign != null)
		{
			game.Player.RudolfTimer.Value = Mathf.Min(game.Player.RudolfTimer.Value, campaign.Cooldown);
		}
	}

	private GiftBoxCampaignData GetCurrentCampaign()
	{
		GiftBoxCampaignData campaign = null;
		DateTime now = timeService.NowUTC();
		foreach( GiftBoxCampaignData cd in CampaignData)
		{
			// Both bounds are inclusive. The first active campaign in table order wins when
			// campaigns overlap.
			if( cd.CampaignStart <= now && now <= cd.CampaignEnd)
			{
				campaign = cd;
				break;
			}
		}
		return campaign;
	}

	private void GiveNextPiece(CardData cd)
	{
		int slotPosition = 0;
		// Picks the lowest grid slot not yet unlocked; unlocked slots {0,1,3} give 2. If every
		// slot is unlocked, the slot stays 0.
		for( int i = 0; i < gacha.cardGridMaxAmount(cd.CardLevels.Value); ++i)
		{
			if( !cd.UnlockedPieces.Contains(i))
			{
				slotPosition = i;
				break;
			}
		}
		// The unlock data is assigned to the gacha service's UnlockedPieces property.
		// PreviouslyUnlocked is a new list made by ToList.
		gacha.UnlockedPieces.Value = new UnlockPiece
		{
			IngredientName = cd.IngredientName,
			PreviousLevel = cd.CardLevels.Value,
			PreviousPlatinumLevel = cd.PlatinumLevels.Value,
			PreviouslyUnlocked = cd.UnlockedPieces.ToList(),
			Position = slotPosition,
			FromSeasonalGift = true,
			SkipAnimation = false
		};
	}

	private string GetGachaGiftTopicText( string locKey)
	{
		// Returns an empty string if the lookup throws.
		string result = string.Empty;
		try
		{
			result = localization.Text(locKey);
		}
		catch( Exception e)
		{
			Debuggable.debug(this, "Failed to use lockey " + locKey + " for GachaGiftTopicText. " + e.Message);
		}
		return result;
	}
		
	public void SetTexts(GameObject g)
	{
		try
		{
			// If a path is missing, Find yields null and GetComponent throws. The catch then skips
			// every step after it, including the countdown binding.
			Text topic = g.transform.Find( "parent/gachaGiftTitle" ).GetComponent<Text>();
			if( topic != null)
			{
				topic.text = GetGachaGiftTopicText(m_currentLocKey);
			}

			Text rudolfText = g.transform.Find( "parent/rudolfText" ).GetComponent<Text>();
			Text rudolfTimer = g.transform.Find( "parent/rudolfTimer" ).GetComponent<Text>();
			if( rudolfText != null)
			{
				rudolfText.gameObject.SetActive(!NextPieceAvailable.Value);
			}
			if( rudolfTimer != null)
			{
				rudolfTimer.gameObject.SetActive(!NextPieceAvailable.Value);
			}

			// The countdown subscription lives as long as g. Each call adds another one.
			game.Player.RudolfTimer.Select(timer => game.UI.formatSeconds(timer))
				.DistinctUntilChanged().SubscribeToText( rudolfTimer ).AddTo( g );
		}
		catch( Exception e)
		{
			Debuggable.debug(this, "Failed to set gacha gift texts " + e.Message);
		}
	}
}
