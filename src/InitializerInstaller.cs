using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Zenject;
using UniRx;

public class InitializerInstaller : AbstractDependencyInstaller
{
	Encryptor encryptor;
	TimeService timeService;

	SaveLoad saveLoad = new SaveLoad ();

	public InitializerInstaller ()
	{
	}

	public override void InstallBindings ()
	{
		bindEncryptor ();
		// The encryptor is resolved early because findOrCreateBaseData below needs it while
		// bindings are still being made.
		encryptor = Container.Resolve<Encryptor> ();

		// BaseData delegate
		PlotDatas plots = PlotDatas.parse();
		// Plot data is parsed once and then shared by both upgrade tables.
		Container.Bind<PlotDatas> ().FromInstance(plots);
		Container.Bind<CashUpgrades>().FromInstance (CashUpgrades.parse(plots));
		Container.Bind<SeedUpgrades> ().FromInstance (SeedUpgrades.parse(plots));

		Container.Bind<GameObject> ().WithId ("Root").FromInstance (gameObject);

		bindSingle<UnbiasedTimeService> ();
		// timeService must be resolved before BaseData is built, because createPlayer seeds the
		// new player with the current UTC ticks.
		timeService = Container.Resolve<TimeService> ();
		bindSingle<PlayerDataLoader> ();

		// Localization
		bindSingle<StringCache> ();

		// settings
		bindSettings ();

		// SaveLoad
		Container.Bind<SaveLoad> ().FromInstance (saveLoad);
		// Dependencies are injected by hand here, because the instance is created outside the
		// container.
		Container.Inject (saveLoad);

		// Instantiator
		Container.Bind<GameInstantiator>().AsSingle ();

		// BaseData
		Container.Bind<BaseData>().FromInstance (findOrCreateBaseData ());

		// Localization
		bindSingle<LocalizationService> ();

		bindAudio ();

		bindSingle<CloudSaveManager> ();
	}

	void bindSettings() {
		Container.Bind<GameSettings>().FromFactory<GameSettingsFactory>().AsSingle();
	}

	/// <summary>
	/// Default method for loading the BaseData. It first looks for the data in the persistent data path.
	/// If there is no data in this folder, then a new BaseData will be created.
	/// </summary>
	public BaseData findOrCreateBaseData() {
		// This must run before the existence check so a save from an older location is found
		// instead of starting a fresh game.
		SyncSaveFileFromExternal ();

		if (File.Exists(SaveLoad.GetPersistentDataPath() + "/saveGame.idl")) {
			try {
				string txtData = File.ReadAllText (SaveLoad.GetPersistentDataPath() + "/saveGame.idl");
				JSONObject data = JSONObject.Create(encryptor.Decrypt(txtData));
				return saveLoad.JSONToBaseData(data);
			}
			catch ( Exception e ) {
				Debuggable.debug( this, "Caught serializationException: " + e.Message + " while reading save game.");
				Debug.Log("STACK: "+e.StackTrace);
				// Any read, decrypt or parse failure leaves the save file as it is: the save's own
				// loader reads it, or its backup, and else starts a new player without writing it.
				return saveLoad.Load();
			}
		}
		// create new player data
		return createPlayer();
	}

	/// <summary>
	/// If no save game is present the game creates a new save game file with default values.
	/// Right now the playerID is the only required information
	/// </summary>
	/// <returns>BaseData instance of the newly created savegame</returns>
	private BaseData createPlayer() {
		BaseData playerData = new BaseData (timeService.NowUTC ().Ticks );

		JSONObject newGameDTO = new JSONObject (JSONObject.Type.OBJECT);
		newGameDTO.AddField ("PlayerId", playerData.playerId);

		// Only the PlayerId is written; other fields fall back to their defaults on the next load.
		File.WriteAllText (SaveLoad.GetPersistentDataPath () + "/saveGame.idl", encryptor.Encrypt( newGameDTO.ToString()  ));
		return playerData;
    }

	/// <summary>
	/// When a new version with new external storage location comes out, this will copy the save file from legacy locations
	/// to the new location, if it doesn't already exist.
	/// Doesn't delete the original file.
	/// </summary>
	public void SyncSaveFileFromExternal () {
		try {
			string curExternalFile = SaveLoad.GetPersistentDataPath () + "/saveGame.idl";

			if (!File.Exists (curExternalFile)) {
				string oldInternalFile = Application.persistentDataPath + "/saveGame.idl";
				string legacyExternalFile = AndroidFilePaths.GetExternalSavePath () + "/saveGame.idl";
				// The legacy external file wins over the old internal one. The internal file is
				// skipped when it is the same path as the current one. src stays null when neither
				// exists, and File.Exists(null) returns false.
				string src = File.Exists (legacyExternalFile) ? legacyExternalFile : (
				                 File.Exists (oldInternalFile) && oldInternalFile != curExternalFile ? oldInternalFile : null);
				
				if (File.Exists (src)) {
					try {
						File.Copy (src, curExternalFile);
						SaveLoad.androidUsesExternal = false;
						Debug.Log ("Copied progress from " + src + " to " + curExternalFile);
					} catch (Exception e) {
						Debug.Log ("Exception copying from " + src + " to " + curExternalFile + " " + e.Message);
						// A failed copy leaves the flag set so saving keeps using external
						// storage.
						SaveLoad.androidUsesExternal = true;
					}
				}
			}
		} catch (Exception e) {
			// Errors are only logged, so a failed sync never stops the load.
			Debug.Log ("Error syncing from external storage: " + e.Message);
		}

	}
}
