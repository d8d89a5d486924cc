/*
 * Binds what the ad test scene needs: scene root, plot data and the upgrades parsed from it,
 * save/load, the loaded player data, the ad providers and the ad service.
 */
using UnityEngine;
using Zenject;

public class AdSceneInstaller : AbstractDependencyInstaller {

	private SaveLoad saveload = new SaveLoad ();

	public override void InstallBindings () {
		Container.Bind<GameObject> ().WithId ("Root").FromInstance (gameObject);
		Container.Bind<GameInstantiator> ().AsSingle ();
		// Parsed once so the cash and seed upgrade tables below share one instance.
		PlotDatas plotDatas = PlotDatas.parse ();
		Container.Bind<PlotDatas> ().FromInstance (plotDatas);

		bindSingle<UnbiasedTimeService> ();
		bindEncryptor ();
		bindSingle<PlayerDataLoader> ();

		Container.Bind<CashUpgrades> ().FromInstance (CashUpgrades.parse (plotDatas));
		Container.Bind<SeedUpgrades> ().FromInstance (SeedUpgrades.parse (plotDatas));
		Container.Bind<SaveLoad> ().FromInstance (saveload);
		Container.Bind<GameSettings> ().FromFactory<GameSettingsFactory> ().AsSingle ();
		bindSingle<StringCache> ();
		// saveload is injected by hand before Load, once the bindings it relies on exist.
		Container.Inject (saveload);
		PlayerData player = (PlayerData)saveload.Load ();

		bindPlayerData (player);

		bindSingle<UnityAdProvider>();
		bindSingle<AdColonyProvider>();
		bindSingle<AppLovinProvider>();
		bindSingle<ChartboostProvider>();

		bindSingle<AdService>();
		bindSingle<LocalizationService>();
		bindSingle<FrequencyCaps> ();
	}

	private void bindPlayerData(PlayerData player)
	{
		Container.Bind <PlayerData>().FromInstance (player);
		// The same loaded object serves requests for both PlayerData and BaseData.
		Container.Bind <BaseData>().FromInstance (player);
	}

	
}
