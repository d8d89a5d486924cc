/*
 * Shows the golden model of a farm prop in place of its normal one once its ID is unlocked. Start
 * fills two dictionaries keyed by the GemShopManager.ObType names, then swaps every ID already in
 * UnlockedGoldenItemIDs and swaps later additions as they arrive. An ID must match one of the six
 * names, or the lookup throws KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;

using Zenject;

public class GoldenItemManager : MonoBehaviour
{
    [Inject] private GameService game;

    public GameObject m_normalDoghouse;
    public GameObject m_normalTractor;
    public GameObject m_normalOuthouse;
    public GameObject m_normalBird;
    public GameObject m_normalBoat;
    public GameObject m_normalSickle;

    public GameObject m_goldenDoghouse;
    public GameObject m_goldenTractor;
    public GameObject m_goldenOuthouse;
    public GameObject m_goldenBird;
    public GameObject m_goldenBoat;
    public GameObject m_goldenSickle;

    Dictionary<string, GameObject> m_goldenObjects;
    Dictionary<string, GameObject> m_normalObjects;

    private void Start() {
        setupitemDictionaries();

        // The dictionaries must be filled first, as the loop and the add subscription read them.
        foreach (var item in game.Player.UnlockedGoldenItemIDs) {
            m_normalObjects[item].SetActive(false);
            m_goldenObjects[item].SetActive(true);
        }

        // Only additions after Start come through ObserveAdd; earlier IDs are handled by the loop
        // above.
        game.Player.UnlockedGoldenItemIDs.ObserveAdd()
             .Select(n => n.Value)
             .Subscribe(goldenItem => {
                 {
                     m_normalObjects[goldenItem].SetActive(false);
                     m_goldenObjects[goldenItem].SetActive(true);
                 }
             }).AddTo(this);

    }

    /// <summary>
    /// Each of the six types is added once to both dictionaries, with the same enum name as key;
    /// Add throws if a key repeats.
    /// </summary>
    private void setupitemDictionaries() {
        m_normalObjects = new Dictionary<string, GameObject>();
        m_goldenObjects = new Dictionary<string, GameObject>();

        m_normalObjects.Add(GemShopManager.ObType.Doghouse.ToString(), m_normalDoghouse);
        m_goldenObjects.Add(GemShopManager.ObType.Doghouse.ToString(), m_goldenDoghouse);

        m_normalObjects.Add(GemShopManager.ObType.Tractor.ToString(), m_normalTractor);
        m_goldenObjects.Add(GemShopManager.ObType.Tractor.ToString(), m_goldenTractor);

        m_normalObjects.Add(GemShopManager.ObType.Outhouse.ToString(), m_normalOuthouse);
        m_goldenObjects.Add(GemShopManager.ObType.Outhouse.ToString(), m_goldenOuthouse);

        m_normalObjects.Add(GemShopManager.ObType.Bird.ToString(), m_normalBird);
        m_goldenObjects.Add(GemShopManager.ObType.Bird.ToString(), m_goldenBird);

        m_normalObjects.Add(GemShopManager.ObType.Boat.ToString(), m_normalBoat);
        m_goldenObjects.Add(GemShopManager.ObType.Boat.ToString(), m_goldenBoat);

        m_normalObjects.Add(GemShopManager.ObType.Sickle.ToString(), m_normalSickle);
        m_goldenObjects.Add(GemShopManager.ObType.Sickle.ToString(), m_goldenSickle);

    }
}
