/*
 * Registers the Zenject bindings: the root object, five pools under string ids, the parsed plot
 * data and the upgrade tables built from it, settings, the save system, the loaded player, and
 * many singleton services, including six ad providers and AdService. The object passed through
 * FarmAway.SceneManager becomes the MainArguments binding. MainArguments ends the transition it
 * was handed, if any, when MainLoaded is called.
 */
using FarmAway;
using UnityEngine;

public class DependencyInstaller : AbstractDependencyInstaller
{
  public PoolManager coinPool;
  public PoolManager shoeBoxAnimPool;
  public PoolManager shoeBoxCollectablesPool;
  public PoolManager gemPool;
  public PoolManager seedPool;

  private SaveLoad saveload = new SaveLoad();

  public override void InstallBindings ()
  {
    Container.Bind<GameObject>().WithId("Root")
      .FromInstance(gameObject);

    Container.Bind<GameInstantiator>().AsSingle();

    Container.Bind<PoolManager>().WithId("CoinPool")
      .FromInstance(coinPool);

    Container.Bind<PoolManager>().WithId("ShoeBoxAnimPool")
      .FromInstance(shoeBoxAnimPool);

    Container.Bind<PoolManager>().WithId("ShoeBoxCollectablesPool")
      .FromInstance(shoeBoxCollectablesPool);

    Container.Bind<PoolManager>().WithId("GemPool")
      .FromInstance(gemPool);

    Container.Bind<PoolManager>().WithId("SeedPool")
      .FromInstance(seedPool);

    // Parsed once and shared: the same instance is bound and passed to both CashUpgrades.parse and
    // SeedUpgrades.parse.
    var plotData = PlotDatas.parse();
    Container.Bind<PlotDatas>().FromInstance(plotData);

    bindSingle<UnbiasedTimeService>();
    bindSingle<GameService>();

    Container.Bind<CashUpgrades>().FromInstance(CashUpgrades.parse(plotData));
    Container.Bind<SeedUpgrades>().FromInstance(SeedUpgrades.parse(plotData));

    bindEncryptor();

    bindSingle<PlayerDataLoader>();
    bindSingle<StringCache>();

    Container.BindInterfacesAndSelfTo<GameSettings>()
      .FromFactory<GameSettings, GameSettingsFactory>().AsSingle();

    Container.Bind<SaveLoad>().FromInstance(saveload);
    // This SaveLoad is created by a field initializer, not by the container, so Container.Inject
    // is needed to fill its injected members.
    Container.Inject(saveload);

    // Uses the object the previous scene passed to SceneManager.LoadLevel. A missing or
    // non-MainArguments object yields a new empty MainArguments.
    MainArguments mainArgs = SceneManager.Arguments(defaultMainArguments);
    Container.Bind<MainArguments>().FromInstance(mainArgs);

    // PlayerDataFactory loads the save, and AsSingle keeps that one PlayerData for every consumer.
    Container
      .Bind<PlayerData>().To<PlayerData>().FromFactory<PlayerDataFactory>().AsSingle();

    // BaseData requests resolve to that same PlayerData instead of triggering a second load.
    Container.Bind<BaseData>().To<PlayerData>().FromResolve();

    bindSingle<AchievementService>();
    bindSingle<GlobalAnalyticsParameters>();
    bindSingle<AnalyticsService>();
    bindSingle<IAPService>();
    bindSingle<GameAnalytics>();
    bindSingle<GemShopManager>();
    bindSingle<FacebookService>();
    bindSingle<NotificationService>();
    bindSingle<TutorialPlayerGoals>();
    bindSingle<SessionStartService>();
    bindSingle<CloudSaveManager>();

    //ads
    bindSingle<UnityAdProvider>();
    bindSingle<AdColonyProvider>();
    bindSingle<AppLovinProvider>();
    bindSingle<ChartboostProvider>();
    bindSingle<VungleAdProvider>();
    bindSingle<FacebookProvider>();
    bindSingle<AdService>();

    bindAudio();

    Container.Bind<BoosterTexts>().AsSingle();

    bindSingle<LocalizationService>();
    bindSingle<FrequencyCaps>();

    bindSingle<GachaService>();
    bindSingle<AutoSaver>();
    bindSingle<OfferManager>();
    
    bindSingle<GiftingService>();
    bindSingle<RewardService>();
    bindSingle<PlayerGoals>();
    bindSingle<DailyLoginService>();
    bindSingle<XPromoService>();
    bindSingle<SessionService>();
    bindSingle<AppsFlyerRunner>();
  }

  protected MainArguments defaultMainArguments ()
  {
    return new MainArguments();
  }
}

public class MainArguments
{
  public TransitionAnimator Transition;

  public void MainLoaded ()
  {
    // Transition is null unless the loading scene supplied one, in which case only the log runs.
    if (Transition != null)
    {
      Transition.EndTransition();
    }
    this.debug("Main loaded");
  }
}
