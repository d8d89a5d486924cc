/*
 * Shows one day of the daily login reward calendar. Init must be called with the reward item and
 * its day number. It works out whether the day is still reachable this month, builds the reward
 * image and picks a frame. It then binds DailyLoginService state and the player's DailyLoginStep
 * to the claimed, tomorrow, selected and text elements. The service's CurrentSelected holds the
 * selected item: an item claims it on click, and on enable when it is the next step. Animator
 * triggers wait for AnimatorReady, which turns true once the Animator reports it is initialized.
 */
using System;
using Big;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class DailyLoginBonusItem : MonoBehaviour
{
	[Inject] DailyLoginService daily;
	[Inject] GachaService gacha;
	[Inject] GameInstantiator instantiator;
	[Inject] PlayerData player;
	[Inject] LocalizationService loc;

	[SerializeField] Button Button;
	[SerializeField] Text RewardText;
	[SerializeField] Transform ImageContentNode;
	[SerializeField]GameObject ClaimedIcon;
	[SerializeField]GameObject DoubleFBIcon;
	[SerializeField]GameObject SelectedFrame;
	[SerializeField]GameObject Tomorrow;
	[SerializeField]GameObject NormalFrame;
	[SerializeField]GameObject CoolFrame;
    [SerializeField]GameObject LastDayFrame;
    [SerializeField]GameObject NewCropFrame;
	[SerializeField]Animator Animator;

    /// <summary>
    /// True when the reward's crop is on the gacha's daily-reward exclusion list. It shows
    /// NewCropFrame, hides the amount text and switches the label to the localized new-crop text.
    /// </summary>
    public ReactiveProperty<bool> NewCrop = new ReactiveProperty<bool>(false);
    public DailyRewardItem Item;
    public int Day;
    bool m_isCoolDailyReward;
    public bool Unavailable;
    ReactiveProperty<bool> AnimatorReady = new ReactiveProperty<bool>();

    /// <summary>
    /// nextDay is 0 when something was claimed today, meaning a nonzero timestamp and a matching
    /// day of month, and 1 otherwise. The item is Unavailable when Day minus step minus nextDay
    /// exceeds the days left in the month. For example, on the 28th of a 30-day month 2 days are
    /// left; with step 10 and no claim today, day 14 needs 3 steps, so it is Unavailable.
    /// </summary>
    public void Init (DailyRewardItem itm, int d) {
        Item = itm;
        Day = d;
        m_isCoolDailyReward = daily.IsCoolDailyReward(Item.Reward.Type);
        var daysInMonth = DateTime.DaysInMonth(daily.CurrentDateTime.Value.Year, daily.CurrentDateTime.Value.Month);
        var daysLeft = daysInMonth - daily.CurrentDateTime.Value.Day;
        var nextDay = player.DailyClaimedTimeStamp.Value != 0 && daily.ClaimedDateTime.Value.Day == daily.CurrentDateTime.Value.Day ? 0 : 1;

        var stepsNeeded = Day - player.DailyLoginStep.Value - nextDay;
        Unavailable = stepsNeeded > (daysLeft);

        this.RewardText.text = this.getRewardText(Item.Reward.Amount);
		try
		{
			// Crop rewards get a container prefab plus a separately instantiated crop image,
			// placed at half scale under the container's cropNode. Other rewards get only their
			// prefab.
			switch (Item.Reward.Type)
			{
				case RewardType.levelsToCrop:
				case RewardType.uniqueGachaPieces:
                
		            NewCrop.Value = gacha.DailyRewardCropsExcludeFromGacha.Contains(this.Item.CropName);
				    
		            var content = instantiator.Instantiate("loginBonusPrefabs/" + Item.ImgPrefab);;
                    content.transform.SetParent(this.ImageContentNode, false);
                    var cropNode = content.transform.Find("cropNode");

                    // For some reason we gotta instatiate these guys like this instead of instantiating them
                    // as part of loginBonusPrefabs, otherwise row 4 (garver/diggo/lucky) has cloned/messed
                    // up card prefabs, where for example the prefab content of the card is randomly missing
                    // for every 2nd time you open the daily login popup
                    GameObject cropImage = instantiator.Instantiate("FarmMastery/CropImages/cropImage" + Item.CropName);
                    cropImage.transform.position = new Vector3(0, 0, 0);
                    cropImage.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
                    cropImage.transform.SetParent(cropNode, false);

					break;
				default:
					var img = instantiator.Instantiate("loginBonusPrefabs/" + Item.ImgPrefab);;
                    img.transform.SetParent(this.ImageContentNode, false);
					break;
			}
		}
		catch (Exception e)
		{
			// A failure here is only logged, and the item is left without an image.
			Debuggable.debug(this, "Failed to instantiate daily reward image : " + e.Message);
		}

		// Selects this item on every enable while it is the next step (step + 1 == Day), or while
		// the last day has already been reached.
		Observable.CombineLatest(this.OnEnableAsObservable(), player.DailyLoginStep, (_, step) => step)
		          .Where(step => (step + 1) == Day || (Day == DailyLoginService.MAX_STEPS && step == Day))
		          .Subscribe(_ => daily.CurrentSelected.SetValueAndForceNotify(this))
		          .AddTo(this);

		DoubleFBIcon.SetActive(Item.DoubleFB);

        this.SetFrameVisibility();
        this.NewCrop.SubscribeToActive(this.NewCropFrame).AddTo(this);
     
        // With a claim available the marker goes to the item two steps ahead, otherwise one step
        // ahead. For example, at step 5 with a claim pending, day 7 shows it. It is hidden
        // whenever the current day of month is 24.
        daily.ClaimAvailable
            .Select(avail => avail ? 2 : 1)
            .Select(offset => (player.DailyLoginStep.Value + offset) == Day && !(daily.CurrentDateTime.Value.Day == 24))
		    .SubscribeToActive(Tomorrow)
            .AddTo(this);
	
		// The claimed icon covers every day up to and including the current step.
		player.DailyLoginStep.Select(step => (Day <= step))
			.SubscribeToActive(ClaimedIcon)
			.AddTo(this);
			
		// The amount text shows only for unclaimed days that are not new-crop rewards.
		Observable.CombineLatest(player.DailyLoginStep.Select(step => Day > step), this.NewCrop, (stepOk, newCrop) => stepOk && !newCrop)
            .SubscribeToActive(this.RewardText.gameObject)
            .AddTo(this);
		
		Button.OnPointerClickAsObservable()
		    .Subscribe(_ => daily.CurrentSelected.SetValueAndForceNotify(this))
		    .AddTo(this);

		daily.CurrentSelected.Select(selected => selected == this)
		    .SubscribeToActive(SelectedFrame)
		    .AddTo(this);
        
        // ReactiveProperty emits its current value on subscribe, so this also runs once right
        // away.
        this.NewCrop.Subscribe(_ =>
        {
            this.RewardText.text = getRewardText(Item.Reward.Amount);
        }).AddTo(this);

        // Makes sure animator is ready to be triggered 1 frame after instantiation
        Observable.EveryUpdate().TakeUntilDestroy(this)
            .Where(_ => Animator != null && Animator.isInitialized)
            .Take(1)
            .Subscribe(_ => {
                AnimatorReady.Value = true;
            }).AddTo(this);

        if (Day == DailyLoginService.MAX_STEPS) {
            
            // Update animator to reflect state immediatly when day 24 UI pop ups
            AnimatorReady.Where(ready => ready).SelectMany(_ => this.OnEnableAsObservable())
                .Subscribe(_ =>
                {
                    // Replays the last-day trigger on every enable after the animator is ready.
                    Animator.SetTrigger("LoginItemLastDay");
                })
                .AddTo(this);

            // For a new crop on the last day, the service is given the crop name, and a click on
            // this object's Button tries a direct purchase.
            if (NewCrop.Value) {     
                daily.BuyCropName.Value = Item.CropName;
                gameObject.GetComponent<Button>().onClick.AddListener(() => BuyCrop());  
            }
        } else {
            
            // Show selected frame
            AnimatorReady.Where(ready => ready).SelectMany(_ => daily.CurrentSelected)
            .Where(selected => selected == this)
            .Subscribe(_ =>
            {
                // Non-last days bounce each time they become selected once the animator is ready.
                this.animateSelection();
            })
            .AddTo(this);
        
        }

        // Item selected and claim has happned
        AnimatorReady.Where(ready => ready).SelectMany(_ => daily.DailyClaimed)
            .Where(claimed => daily.CurrentSelected.Value == this && !claimed.Purchased)
            .Subscribe(_ =>
            {
                // Purchased claims are filtered out, so only a regular claim of the selected item
                // plays this animation.
                Animator.SetTrigger("LoginItemClaim");
            })
            .AddTo(this);
	}

    /// <summary>
    /// Buying goes ahead only while the item is a new crop and the service reports buying as
    /// available.
    /// </summary>
    void BuyCrop() {
        if (this.NewCrop.Value && daily.BuyCropAvailable.Value) {
            daily.BuyNewCropDirectly(this);
        }
    }

    /// <summary>
    /// Each selection adds a one-shot subscription that sets the idle trigger the next time a
    /// different item is selected.
    /// </summary>
    void animateSelection()
    {
        // Trigger animation bounce effect
        Animator.SetTrigger("LoginItemBounce");

        // When another item gets selected animate this one to idle
        daily.CurrentSelected
            .Where(selected => selected != this)
            .Take(1)
            .Subscribe(__ => Animator.SetTrigger("LoginItemIdle"))
            .AddTo(this);
    }

    /// <summary>
    /// Multiply rewards win over new crops and show the float amount with "X", such as "1.5X".
    /// Otherwise new crops show a localized label and all other rewards show the amount through
    /// ToInt.
    /// </summary>
    private string getRewardText(BigDouble amount) {
        if (this.Item.Reward.isMultiplyReward()) {
            return amount.ToFloat().ToString() + "X";
        }

        if (NewCrop.Value)  {
            return loc.Text("dailylogin.LoginItem.NewText");
        }

        return amount.ToInt().ToString();
    }

    /// <summary>
    /// The last-day frame takes precedence over the cool frame, which takes precedence over the
    /// normal one. Only one frame is activated, and none are deactivated here.
    /// </summary>
    void SetFrameVisibility() {
        if (Day == DailyLoginService.MAX_STEPS) {
            this.LastDayFrame.SetActive(true);
        } else if (m_isCoolDailyReward) {
			this.CoolFrame.SetActive(true);
		} else {
			this.NormalFrame.SetActive(true);
		}
    }
}
