/*
 * Runs a step-by-step tutorial overlay driven by the player's goal step. It shows each goal's
 * text, reveals more UI elements as steps advance, and moves an animated pointing finger over
 * scene or UI targets. Start caches the finger targets, records every higher step the player
 * reaches, and sets up the current step. Update then moves the on-screen step forward one at a
 * time, and each move runs a coroutine that plays the completion animation before SetupStep shows
 * the next step. Most step methods build UniRx streams that stop when the goal step leaves that
 * step, and they share the finger through ShowFinger, FingerTapped and m_showingFinger. Once the
 * step reaches TutorialSteps, TutorialCompleted reveals the full UI and destroys this object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Zenject;
using UniRx;
using Big;
using UniRx.Triggers;
using UnityEngine.EventSystems;

/// <summary>
/// MonoBehaviour whose services are injected by Zenject; scene references are assigned through the
/// serialized and public fields.
/// </summary>
public class TutorialManager : MonoBehaviour
{
    [Inject]
    GameService game;

    [Inject]
    TutorialPlayerGoals goals;
    [Inject]
    SessionStartService sessionStartService;

    [SerializeField]
    GameObject CloudSyncButton;

    public GameObject CropSelectionBackButton;

    public GameObject plantReminder;

    public GameObject TutorialFinger;
    public Animator FingerAnimator;

    public GameObject Goal;
    public GameObject GoalCompleted;
    public Text GoalText;
    public GameObject SkipTutorialButton;

    public RectTransform PlantButtonTransform;
    public RectTransform FarmImprovementTransform;

    public Transform CarrotAutomatorTransform;

    public Transform CloudTransform;

    public RectTransform SunTransform;

    public GameObject ImprovementHomeTab;

    /// <summary>
    /// Finger targets keyed by name, filled once in Start. The step methods look these keys up
    /// directly, so a key they read must be added here first or the lookup throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<string, Vector3> m_fingerPositions;
    /// <summary>
    /// Rotations for targets whose finger is tilted; targets not listed here are shown with an
    /// identity rotation by their step method.
    /// </summary>
    Dictionary<string, Quaternion> m_fingerRotations;

    /// <summary>
    /// Gate for step transitions. SetupStep sets it true once a goal is on screen, and Update
    /// clears it when it starts a transition, so only one transition coroutine runs at a time.
    /// </summary>
    public ReactiveProperty<bool> TransitionAllowed = new ReactiveProperty<bool>(false);
    /// <summary>
    /// Whether the finger is currently shown. Hide branches check it so RemoveFinger is not
    /// triggered twice, and hideFingerDuringMenu combines it with MenuOpen.
    /// </summary>
    ReactiveProperty<bool> m_showingFinger = new ReactiveProperty<bool>(false);

    Animator m_goalAnimator;

    /// <summary>
    /// Highest goal step seen after Start, raised only by increases of PlayerGoalStep.
    /// </summary>
    int m_maxVisualStep;
    /// <summary>
    /// Step whose goal text and UI are currently on screen; Update moves it toward m_maxVisualStep
    /// one step per transition.
    /// </summary>
    int m_currentVisualStep;

    public Camera UIcam;
    /// <summary>
    /// Steps 0 to 10 have handlers; a goal step of 11 or more counts as finished.
    /// </summary>
    public const int TutorialSteps = 11;

    void Start()
    {
        // Hidden for the whole tutorial and only turned back on in TutorialCompleted.
        CropSelectionBackButton.SetActive(false);

        // Bound to whether the step is below 5; DistinctUntilChanged passes a value only when that
        // boolean flips. This is set up before the completion check, so it is bound even when the
        // tutorial is already finished.
        game.Player.PlayerGoalStep.Select(step => step < 5).DistinctUntilChanged().SubscribeToActive(CloudSyncButton).AddTo(this);

        // A finished tutorial skips all finger setup; TutorialCompleted reveals everything and
        // destroys this object.
        if (CheckTutorialDone())
        {
            TutorialCompleted();
            return;
        }

        // Only shown when both the Unity debug-build flag and the game's own setting are set.
        if (Debug.isDebugBuild && game.settings.DebugBuild)
        {
            SkipTutorialButton.SetActive(true);
        }

        m_fingerPositions = new Dictionary<string, Vector3>();

        // The scene point is projected through the main camera's viewport into the UI camera's
        // space, so a finger drawn by UIcam lands over that point. It is computed once here, so
        // camera moves made later do not change it.
        Vector3 carrotPos = UIcam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(new Vector3(0, 0, 0)));
        m_fingerPositions.Add("Carrots", carrotPos);

        // Same projection as the carrot target, using scene point (0, 0, 2).
        Vector3 cowPos = UIcam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(new Vector3(0, 0, 2)));
        m_fingerPositions.Add("Cows", cowPos);

        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners[2]
        // is the top-right corner of the plant button.
        PlantButtonTransform.GetWorldCorners(corners);
        m_fingerPositions.Add("PlantButton", corners[2]);

        m_fingerPositions.Add("FarmImprovement", FarmImprovementTransform.position);
        m_fingerPositions.Add("CarrotAutomator", CarrotAutomatorTransform.position);

        m_fingerRotations = new Dictionary<string, Quaternion>();
        m_fingerRotations.Add("PlantButton", Quaternion.Euler(0, 0, 80));
        m_fingerRotations.Add("FarmImprovement", Quaternion.Euler(0, 0, 310));
        m_fingerRotations.Add("Cloud", Quaternion.Euler(0, 0, 310));

        m_goalAnimator = Goal.GetComponent<Animator>();

        // A value of -1 means no goal has started yet. Step 0 is stored and its goal is set up
        // before BindSubs subscribes, so SetupStep reads 0 and this change is not counted as an
        // advance.
        if(game.Player.PlayerGoalStep.Value ==-1)
        {
            game.Player.PlayerGoalStep.Value = 0;
            goals.SetupGoal();
        }

        BindSubs();

        // While a cloud-sync conflict is shown, the finger images are disabled; the finger's
        // animation and state stay as they are.
        sessionStartService.ShowCloudSyncConflict.Subscribe(conflict =>
        {
            ToggleEnableFingerImages(!conflict);
        }).AddTo(this);
    }

    bool CheckTutorialDone()
    {
        return game.Player.PlayerGoalStep.Value >= TutorialSteps;
    }

    void BindSubs()
    {
        // Skip(1) drops the immediate replay of the current value, so only later changes count.
        // The Where ignores values that are not higher than the max, so a lower step never moves
        // the tutorial backward.
        game.Player.PlayerGoalStep.Skip(1).Where(step => step > m_maxVisualStep).Subscribe(step =>
        {
            m_maxVisualStep = step;
        }
        ).AddTo(this);

        // The loaded step is shown directly without the completion animation, and the on-screen
        // step is set to match it.
        SetupStep(game.Player.PlayerGoalStep.Value);
        m_currentVisualStep = game.Player.PlayerGoalStep.Value;
    }

    void Update()
    {
        // For example, with current 2 and max 4, a coroutine runs from step 2 and current becomes
        // 3. The next transition waits until the coroutine's SetupStep(3) sets TransitionAllowed
        // again, roughly 3 seconds later.
        if (m_currentVisualStep < m_maxVisualStep)
        {
            if (TransitionAllowed.Value)
            {
                TransitionAllowed.Value = false;
                StartCoroutine(TutorialStepTransition(m_currentVisualStep));
                m_currentVisualStep++;
            }
        }

    }

    /// <summary>
    /// A normal step takes 0.5 s plus 2.5 s before the next step is set up. The final step, whose
    /// transitionFrom is 10, takes 0.5 + 1.45 + 0.5 s and then calls SetupStep(11), which reaches
    /// TutorialCompleted.
    /// </summary>
    IEnumerator TutorialStepTransition(int transitionFrom)
    {
        GoalCompleted.SetActive(true);

        yield return new WaitForSeconds(0.5f);

        m_goalAnimator.SetTrigger("GoalCompleted");

        //Last goal
        if (transitionFrom + 1 >= TutorialSteps)
        {
            m_goalAnimator.SetTrigger("TransitionIntoGoals");

            yield return new WaitForSeconds(1.45f);

            // Shown partway through the final animation, between its two waits.
            game.UI.ShowGoalButton.Value = true;

            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            yield return new WaitForSeconds(2.5f);
        }
        // Hides the old goal panel just before SetupStep reactivates it with the next goal's text.
        Goal.SetActive(false);
        GoalCompleted.SetActive(false);
        SetupStep(transitionFrom + 1);
    }

    /// <summary>
    /// At TutorialSteps there is no goal to show, so the goal text is skipped and TransitionAllowed
    /// stays false. Any other step indexes goals.Items directly.
    /// </summary>
    void SetupStep(int step)
    {
        if (step != TutorialSteps)
        {
            GoalText.text = goals.Items[step].description;
            Goal.SetActive(true);
            TransitionAllowed.Value = true;
        }

        SetupUIElementsForStep(step);

    }    

    void SetupUIElementsForStep(int step)
    {
        // Any value outside 0 to 10 falls to default and completes the tutorial.
        switch (step)
        {
            case 0:
                TutorialStep0();
                break;
            case 1:
                TutorialStep1();
                break;
            case 2:
                TutorialStep2();
                break;
            case 3:
                TutorialStep3();
                break;
            case 4:
                TutorialStep4();
                break;
            case 5:
                TutorialStep5();
                break;
            case 6:
                TutorialStep6();
                break;
            case 7:
                TutorialStep7();
                break;
            case 8:
                TutorialStep8();
                break;
            case 9:
                TutorialStep9();
                break;
            case 10:
                TutorialStep10();
                break;
            default:
                TutorialCompleted();
                break;
        }
    }

    /// <summary>
    /// Hides the finger while a menu is open during the given step. When MenuOpen and
    /// m_showingFinger are both true and the toggle menu is off, it emits RemoveFinger. It then
    /// waits for the first close and emits ShowFinger, unless the toggle menu is on at that moment.
    /// Switch drops a pending close-wait if another open arrives, and TakeUntil ends the whole
    /// chain once the goal step differs from the given step.
    /// </summary>
    void hideFingerDuringMenu(int step)
    {
        var stepChanged = game.Player.PlayerGoalStep.Where(currentStep => currentStep != step);
        var menuActive = game.UI.MenuOpen
            .CombineLatest(m_showingFinger, (m, f) => m && f && game.UI.ToggleMenuOn.Value == false) //Open
            .Where(shouldHideDuringMenu => shouldHideDuringMenu)
            .Select(_ => "RemoveFinger")
            .Select(rm => Observable.Return(rm)
                .Concat(
                    game.UI.MenuOpen
                     .Where(m => !m) // Close
                     .Take(1)
                     .Where(_ => game.UI.ToggleMenuOn.Value == false) // A toggle menu leaves the finger to its step
                     .Select(_ => "ShowFinger")
                )
            )
            .Switch()
            .TakeUntil(stepChanged) //No need to listen to menu opens if the quest has moved on
            .ToReactiveProperty();

        menuActive.Concat(
            //menuActive.Value happens to be the state we want to restore to after menu is hidden
            menuActive.Value == "RemoveFinger"
                ? Observable.Return("ShowFinger")
                : Observable.Empty<string>()
        )
        .Do(d => Debuggable.debugTMP(this, $"{step} DIPPA: {d}") )
        .Subscribe(state =>
        {
            // The state string is also the animator trigger name, and it is kept in step with
            // m_showingFinger. ShowFinger here does not move the finger, so it reappears where and
            // how it was last placed.
            if (state == "RemoveFinger")
            {
                m_showingFinger.Value = false;
            }
            else
            {
                m_showingFinger.Value = true;
            }

            FingerAnimator.SetTrigger(state);
        }).AddTo(this);
    }

    void TutorialStep0()
    {
        // Step 0 starts with the finger over the carrot plot.
        ShowFinger(m_fingerPositions["Carrots"], Quaternion.Euler(0, 0, 0), "show step0");

        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;

        // On the first change away from step 0, the handler hides the finger if it is still
        // showing.
        var after1stStep = game.Player.PlayerGoalStep.Where(step => step != 0).Select(_ => false);
        after1stStep.TakeUntil(after1stStep).Concat(Observable.Return(false)).Subscribe(_ =>
        {
            if (m_showingFinger.Value)
            {
                FingerTapped("hide step0");
            }
        }
        ).AddTo(this);

        hideFingerDuringMenu(0);
    }

    void TutorialStep1()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;

        var playerGoalNot1 = game.Player.PlayerGoalStep.Where(step => step != 1).Select(_ => false);
        // Pointer-enter events on the carrot plot's button, taken only while the step is 1.
        var carrotPressed = game.Player.PlayerGoalStep
            .Where(step => step == 1)
            .SelectMany(_ => game.Plots["Carrots"].GetComponent<PlotManager>().PlotButton.OnPointerEnterAsObservable().TakeUntil(playerGoalNot1));
        // Each enter starts a new 1-second timer that emits true, and Switch cancels any earlier
        // timer.
        var carrotPressedDelayed = carrotPressed.Select(_ => Observable.Return(true).Delay(TimeSpan.FromSeconds(1.0f))).Switch();
        // An enter hides the finger at once, and it reappears 1 s after the last enter. For
        // example, enters at 0 s and 0.6 s give a single false and then true at 1.6 s. StartWith
        // shows the finger when the step begins.
        var showFingerCarrot = carrotPressed.Select(_ => false).Merge(carrotPressedDelayed).DistinctUntilChanged().StartWith(true);
        // When the step leaves 1 the chain completes, and the appended false hides the finger.
        showFingerCarrot.TakeUntil(playerGoalNot1).Concat(Observable.Return(false)).Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["Carrots"], Quaternion.Euler(0, 0, 0), "show step1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide step1");
                }
            }

        }).AddTo(this);

        hideFingerDuringMenu(1);
    }

    void TutorialStep2()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;

        var playerGoalNot2 = game.Player.PlayerGoalStep.Where(step => step != 2).Select(_ => false);
        //toggling the plant button menu
        var toggleButtonEnter = game.Player.PlayerGoalStep
            .Where(step => step == 2)
            .SelectMany(_ => game.UI.ToggleMenuOn.TakeUntil(playerGoalNot2));
        // When the toggle menu closes, true arrives after 1 s; when it opens, false arrives with
        // no delay. Switch cancels a pending true.
        var showFingerOnToggle = toggleButtonEnter.Select(toggleOn => Observable.Return(!toggleOn).Delay(TimeSpan.FromSeconds(!toggleOn ? 1.0f : 0))).Switch();

        // The finger points at the plant button while the toggle menu is closed and is hidden as
        // soon as it opens.
        toggleButtonEnter.Where(toggle => toggle).Select(_ => false).Merge(showFingerOnToggle).DistinctUntilChanged().Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["PlantButton"], m_fingerRotations["PlantButton"], "show - step2 obs1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step2 obs1");
                }
            }

        }).AddTo(this);

        //hide when the first carrot has been plant
        var carrotPlants = Observable.Return(1.0f).Concat(
            game.Plots["Carrots"].GetComponent<PlotManager>().State.ProductionAmount.Where(amount => amount > 1.0f)
                .TakeUntil(playerGoalNot2)
            );

        //can afford plant
        var canAfford = game.Player.Money.CombineLatest(game.Plots["Carrots"].GetComponent<PlotManager>().StackPrice, (money, stackPrice) =>
        {
            // Recomputed whenever either money or the carrot stack price emits.
            return money >= stackPrice;
        });

        // carrotPlants begins with a seed value and then passes each carrot ProductionAmount above
        // 1.0 during step 2. For each toggle change and each plant, this follows canAfford,
        // delaying true by 1 s and passing false at once. Each of the three Switch calls flattens
        // one level, and newer inner streams replace older ones.
        var canAffordEtc = toggleButtonEnter
        .Select(toggleOn => carrotPlants.Select(_ => canAfford.Select(can => Observable.Return(can).Delay(TimeSpan.FromSeconds(!can ? 0.0f : 1.0f)))))
        .Switch()
        .Switch()
        .Switch();

        // Each plant hides the carrot finger at once, and it returns 1 s later if the next carrot
        // is still affordable. The chain ends when the toggle menu closes, and its appended false
        // hides the finger.
        var showAfter2sofPlant = carrotPlants.Select(__ => false).Merge(canAffordEtc).DistinctUntilChanged().TakeUntil(toggleButtonEnter.Where(toggle => !toggle)).Concat(Observable.Return(false));
        // Restarts the carrot-finger logic each time the toggle menu opens. It ends when the step
        // leaves 2, and the appended false hides the finger.
        toggleButtonEnter.Where(toggle => toggle).Select(_ => showAfter2sofPlant).Switch().TakeUntil(playerGoalNot2).Concat(Observable.Return(false)).Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["Carrots"], Quaternion.Euler(0, 0, 0), "show - step2 obs2");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step2 obs2");
                }
            }

        }).AddTo(this);

        hideFingerDuringMenu(2);
    }

    void TutorialStep3()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;

        var playerGoalNot3 = game.Player.PlayerGoalStep.Where(step => step != 3).Select(_ => false);
        //toggling the plant button menu
        var toggleButtonEnter = game.Player.PlayerGoalStep
            .Where(step => step == 3)
            .SelectMany(_ => game.UI.ToggleMenuOn.TakeUntil(playerGoalNot3));
        // Polarity is reversed from step 2: opening the toggle menu shows the plant-button finger
        // after 1 s, and closing it hides the finger at once.
        var showFingerOnToggle = toggleButtonEnter.Select(toggleOn => Observable.Return(toggleOn).Delay(TimeSpan.FromSeconds(toggleOn ? 1.0f : 0f))).Switch();

        toggleButtonEnter.Where(toggle => !toggle).Select(_ => false).Merge(showFingerOnToggle).DistinctUntilChanged().Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["PlantButton"], m_fingerRotations["PlantButton"], "show - step3 obs1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step3 obs1");
                }
            }

        }).AddTo(this);

        // Begins with a seed true, then emits each time the cow plot reports unlocked during step
        // 3.
        var cowLocked = Observable.Return(true).Concat(
           game.Plots["Cows"].GetComponent<PlotManager>().State.Locked.Where(locked => !locked)
               .TakeUntil(playerGoalNot3)
           );

        //can afford the ingredient
        var canAfford = game.Player.Money.Select(money =>
        {
            // The cow ingredient counts as affordable when its unlock price is at most the
            // player's money.
            return game.Plots["Cows"].GetComponent<PlotManager>().Data.Economy.IngredientUnlockPrice <= money;
        });

        var canAffordEtc = toggleButtonEnter
            .Select(toggleOn => cowLocked.Select(_ => canAfford.Select(can => Observable.Return(can).Delay(TimeSpan.FromSeconds(!can ? 0.0f : 1.0f)))))
            .Switch()
            .Switch()
            .Switch();

        // An unlock hides the cow finger at once, and canAfford decides whether it returns after 1
        // s. The chain ends when the toggle menu opens, and its appended false hides the finger.
        var showAfter2sofPlant = cowLocked.Select(__ => false).Merge(canAffordEtc).DistinctUntilChanged().TakeUntil(toggleButtonEnter.Where(toggle => toggle)).Concat(Observable.Return(false));

        // Restarts the cow-finger logic each time the toggle menu closes, until the step leaves 3.
        toggleButtonEnter.Where(toggle => !toggle).Select(_ => showAfter2sofPlant).Switch().TakeUntil(playerGoalNot3).Concat(Observable.Return(false)).Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["Cows"], Quaternion.Euler(0, 0, 0), "show - step3 obs2");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step3 obs2");
                }
            }

        }).AddTo(this);

        hideFingerDuringMenu(3);
    }

    void TutorialStep4()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;

        // Step 4 only shows the plant reminder and builds no finger streams.
        plantReminder.gameObject.SetActive(true);
    } 

    void TutorialStep5()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowPlotDiscState.Value = true;

        // The reminder turned on in step 4 is turned off here.
        plantReminder.gameObject.SetActive(false);

        var playerGoalNot5 = game.Player.PlayerGoalStep.Where(step => step != 5).Select(_ => false);
        var officeOpen = game.Player.PlayerGoalStep
            .Where(step => step == 5)
            .SelectMany(_ => game.UI.FarmImprovementOfficeOpen.TakeUntil(playerGoalNot5));
        // True while either the improvement office or a menu is open. CombineLatest emits only
        // after both sources have a value.
        var officeOrMenuOpen = officeOpen.CombineLatest(game.UI.MenuOpen, (office, menu) =>
        {
            return office ? true : menu;
        }).TakeUntil(playerGoalNot5);
        // Begins with true, so the plant-button finger is scheduled as soon as step 5 starts.
        var toggleMenuOn = Observable.Return(true).Concat(game.Player.PlayerGoalStep
            .Where(step => step == 5)
            .SelectMany(_ => game.UI.ToggleMenuOn.TakeUntil(playerGoalNot5)));
        var showFingerPlant = toggleMenuOn.Select(toggle => Observable.Return(toggle).Delay(TimeSpan.FromSeconds(toggle ? 1.0f : 0f))).Switch();

        // Three handlers in this step drive the same finger, so the latest emission among them
        // decides where it points.
        toggleMenuOn.Where(toggle => toggle == false).Select(_ => false).Merge(showFingerPlant).DistinctUntilChanged().Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["PlantButton"], m_fingerRotations["PlantButton"], "show - step5 obs1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step5 obs1");
                }
            }

        }).AddTo(this);

        // The farm-improvement finger is shown 1 s after both the office/menu and the toggle menu
        // are closed, and hidden at once when either opens.
        var showFingerFarmImprovements = 
            officeOrMenuOpen.CombineLatest(toggleMenuOn, (open,toggled) => !open && !toggled)
            .Select(shouldshow => Observable.Return(shouldshow).Delay(TimeSpan.FromSeconds(!shouldshow ? 0.0f : 1.0f)))
            .Switch();

        officeOrMenuOpen.Where(toggle => toggle == true).Select(_=> false).Merge(showFingerFarmImprovements).DistinctUntilChanged().Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["FarmImprovement"], m_fingerRotations["FarmImprovement"], "show - step5 obs2");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step5 obs2");
                }
            }

        }).AddTo(this);

        // Affordable here means at least 1000 money.
        var canAfford = game.Player.Money.Select(money =>
        {
            return new BigDouble(1000.0) <= money;
        });

        // Starts false and follows the home tab's enable and disable events during step 5.
        ReactiveProperty<bool> homeTabOpen = new ReactiveProperty<bool>();
        ImprovementHomeTab.OnEnableAsObservable().TakeUntil(playerGoalNot5).Subscribe(_ =>
        {
            homeTabOpen.Value = true;
        }).AddTo(this);
        ImprovementHomeTab.OnDisableAsObservable().TakeUntil(playerGoalNot5).Subscribe(_ =>
        {
            homeTabOpen.Value = false;
        }).AddTo(this);

        // The automator finger needs the home tab open and the 1000 money reached, with true
        // delayed 1 s and false passed at once.
        var showFingerCarrotAutomator =
            homeTabOpen.CombineLatest(canAfford, (open, afford) => ( !open ? false : afford))
            .Select(shouldshow => Observable.Return(shouldshow).Delay(TimeSpan.FromSeconds(!shouldshow ? 0.0f : 1.0f)))
            .Switch();

        // When the step leaves 5 the chain completes, and the appended false hides the finger.
        homeTabOpen.Where(toggle => !toggle).Select(_ => false).Merge(showFingerCarrotAutomator).DistinctUntilChanged().TakeUntil(playerGoalNot5).Concat(Observable.Return(false)).Subscribe(show =>
        {
            if (show)
            {
                ShowFinger(m_fingerPositions["CarrotAutomator"], Quaternion.Euler(0, 0, 0), "show - step5 obs3");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step5 obs3");
                }
            }

        }).AddTo(this);
    }

    void TutorialStep6()
    {
        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;

        var playerGoalNot6 = game.Player.PlayerGoalStep.Where(step => step != 6).Select(_ => false);
        var menuOpen = game.Player.PlayerGoalStep
            .Where(step => step == 6)
            .SelectMany(_ => game.UI.MenuOpen.TakeUntil(playerGoalNot6));
        // A closed menu shows the finger after 1 s, and an open menu hides it at once.
        var showFingerOnToggle = menuOpen.Select(shouldHide => Observable.Return(!shouldHide).Delay(TimeSpan.FromSeconds(!shouldHide ? 1.0f : 0f))).Switch();

        menuOpen.Where(open => open).Select(_ => false).Merge(showFingerOnToggle).DistinctUntilChanged().TakeUntil(playerGoalNot6).Concat(Observable.Return(false)).Subscribe(show =>
        {
            if (show)
            {
                // The cloud position is projected on each show rather than cached, so the finger
                // follows CloudTransform's current position.
                ShowFinger(UIcam.ViewportToWorldPoint(Camera.main.WorldToViewportPoint(CloudTransform.position)), m_fingerRotations["Cloud"], "show - step6 obs1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step6 obs1");
                }
            }

        }).AddTo(this);
    }

    void TutorialStep7()
    {
        plantReminder.gameObject.SetActive(true);

        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;

        var playerGoalNot7 = game.Player.PlayerGoalStep.Where(step => step != 7).Select(_ => false);

        // The daily button is revealed once money reaches 20000 during step 7, and Take(1) stops
        // the subscription after that.
        game.Player.Money
            .TakeUntil(playerGoalNot7)
            .Where(m => m >= 20000.0)
            .Take(1)
            .Subscribe(_ =>
            {
                game.UI.ShowDailyButton.Value = true;
            }).AddTo(this);
    }

    void TutorialStep8()
    {
        plantReminder.gameObject.SetActive(false);

        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        game.UI.ShowDailyButton.Value = true;

        var playerGoalNot8 = game.Player.PlayerGoalStep.Where(step => step != 8).Select(_ => false);
        // Counts as open while either the main menu or the daily login menu is open.
        var menuOpen = game.Player.PlayerGoalStep
            .Where(step => step == 8)
            .SelectMany(_ => game.UI.MenuOpen.CombineLatest(game.UI.DailyLoginMenuOpen, (menu, dailyLogin) => menu ? true : dailyLogin).TakeUntil(playerGoalNot8));
        var showFingerOnToggle = menuOpen.Select(shouldHide => Observable.Return(!shouldHide).Delay(TimeSpan.FromSeconds(!shouldHide ? 1.0f : 0f))).Switch();

        menuOpen.Where(open => open).Select(_ => false).Merge(showFingerOnToggle).DistinctUntilChanged().TakeUntil(playerGoalNot8).Concat(Observable.Return(false)).Subscribe(show =>
        {
            if (show)
            {
                Vector3[] corners = new Vector3[4];
                SunTransform.GetWorldCorners(corners);
                // corners[3] is the bottom-right corner of the sun button.
                ShowFinger(corners[3], Quaternion.Euler(0, 0, 0), "show - step8 obs1");
            }
            else
            {
                if (m_showingFinger.Value)
                {
                    FingerTapped("hide - step8 obs1");
                }
            }

        }).AddTo(this);
    }

    void TutorialStep9()
    {
        plantReminder.gameObject.SetActive(true);

        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowHarvestButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        game.UI.ShowDailyButton.Value = true;

        // Checked only once, at setup. SetupStep has already activated Goal, so this hides the
        // panel if the sun event is running at that moment.
        if (game.SunEventOn.Value)
        {
            Goal.SetActive(false);
        }
    }

    void TutorialStep10()
    {
        plantReminder.gameObject.SetActive(false);

        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowHarvestButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        game.UI.ShowMoleEntryPoint.Value = true;
        game.UI.ShowDailyButton.Value = true;

        // Same one-time check as in step 9, applied after SetupStep has shown the goal.
        if (game.SunEventOn.Value)
        {
            Goal.SetActive(false);
        }
    }

    void TutorialCompleted()
    {
        CropSelectionBackButton.SetActive(true);

        game.UI.TutorialDone.Value = true;

        game.UI.ShowPlayerXP.Value = true;
        game.UI.ShowCoins.Value = true;
        game.UI.ShowGems.Value = true;
        game.UI.ShowSeeds.Value = true;
        game.UI.ShowPlotDiscState.Value = true;
        game.UI.ShowPlantButton.Value = true;
        game.UI.ShowFarmerButton.Value = true;
        game.UI.ShowFarmImprovementButton.Value = true;
        game.UI.ShowShoeboxesButton.Value = true;
        game.UI.ShowMoreGamesButton.Value = true;
        game.UI.ShowCloudButton.Value = true;
        game.UI.ShowSunButton.Value = true;
        game.UI.ShowHarvestButton.Value = true;
        game.UI.ShowMoleEntryPoint.Value = true;
        game.UI.ShowGoalButton.Value = true;
        game.UI.ShowDailyButton.Value = true;

        TutorialFinger.SetActive(false);
        Goal.SetActive(false);
        GoalCompleted.SetActive(false);
        SkipTutorialButton.SetActive(false);

        // Destroying this object also disposes every subscription added with AddTo(this).
        Destroy(gameObject);
    }

    public void SkipTutorial()
    {
        // The step is stored first, so step-scoped streams see the step change before the object
        // is destroyed.
        game.Player.PlayerGoalStep.Value = TutorialSteps;
        TutorialCompleted();
    }

    void FingerTapped(string dbgMsg)
    {
        m_showingFinger.Value = false;
        // Also used for hides that have nothing to do with a tap.
        FingerAnimator.SetTrigger("RemoveFinger");
    }

    void ShowFinger(Vector3 location, Quaternion rot, string dbgMsg)
    {
        m_showingFinger.Value = true;
        TutorialFinger.transform.rotation = rot;
        // The x and y come from the target, and z is always set to -5.
        TutorialFinger.transform.position = new Vector3(location.x, location.y, -5);
        FingerAnimator.SetTrigger("ShowFinger");
    }

    /// <summary>
    /// Only the Image components are switched, so m_showingFinger and the animator state stay as
    /// they are, and the finger reappears in place once enabled again.
    /// </summary>
    void ToggleEnableFingerImages(bool enable)
    {
        for (var i = 0; i < fingerImages.Length; i++)
        {
            fingerImages[i].enabled = enable;
        }
    }

    /// <summary>
    /// Read by ToggleEnableFingerImages on each cloud-sync conflict value, so it must be assigned
    /// before Start subscribes to that value.
    /// </summary>
    public Image[] fingerImages;
}
