/*
 * Builds previews of a player's mastery card as it would look after gaining extra pieces or
 * levels, leaving the player's stored card unchanged. Each public entry copies the stored card
 * into a temporary CardData and advances the copy. It then either renders the copy to a texture on
 * a new image object or returns a full card object built from it.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MasteryCardImageManager : MonoBehaviour
{
	[Inject]
	GameInstantiator instantiator;
	[Inject]
	GameService game;

	[Inject]
	GachaService gacha;

	public RenderToTexture cardRenderer;

	public GameObject CardPrefab;
	public GameObject CardImagePrefab;

	public GameObject GetPlotImageObjectWithPiecesAdded (string ingredient, int pieces)
	{
		var tempCardData = AddCardPieces (GetTempCardData (ingredient), pieces);
		return GetPlotImageObject (GetPlotTextureFromCardData (tempCardData), ingredient);
	}

	public GameObject GetPlotImageObjectWithCardLevelsAdded (string ingredient, int levels)
	{
		var tempCardData = AddCardLevels (GetTempCardData (ingredient), levels);
		return GetPlotImageObject (GetPlotTextureFromCardData (tempCardData), ingredient);
	}

	public GameObject GetOriginalPlotGameObjectWithPiecesAdded (string ingredient, int pieces)
	{
		var tempCardData = AddCardPieces (GetTempCardData (ingredient), pieces);
		return GetOrigCardGameObject (tempCardData);
	}

	public GameObject GetOriginalPlotGameObjectWithLevelsAdded (string ingredient, int levels)
	{
		var tempCardData = AddCardLevels (GetTempCardData (ingredient), levels);
		return GetOrigCardGameObject (tempCardData);
	}

	/// <summary>
	/// At Platinum, each extra level keeps Platinum with a forced notify and adds one to
	/// PlatinumLevels; one step below Platinum with levels 3 ends at Platinum with PlatinumLevels
	/// up by 2.
	/// </summary>
	private CardData AddCardLevels (CardData cd, int levels)
	{
		for (int i = 0; i < levels; i++) {
			if (cd.CardLevels.Value != CardLevel.Platinum) {
				cd.CardLevels.Value = cd.CardLevels.Value.Next ();
			} else {
				cd.CardLevels.SetValueAndForceNotify (CardLevel.Platinum);
				cd.PlatinumLevels.Value += 1;
			}
		}
		return cd;
	}

	private CardData AddCardPieces (CardData cd, int pieces)
	{
		for (int i = 0; i < pieces; i++) {
			// The gacha service recomputes the card's level after each piece, so later pieces use
			// the updated level's grid size.
			cd.UnlockedPieces.Add (GiveNextPiece (cd));
			gacha.UpdateCardLevels (cd);
		}
		return cd;
	}

	public Texture GetPlotTextureFromCardData (CardData cd)
	{
		// The card object is temporary: it renders through cardRenderer and is destroyed before
		// only the texture is returned.
		GameObject cm = instantiator.Instantiate (CardPrefab);
		CardManager cardManager = cm.GetComponent<CardManager> ();
		cardManager.data = cd;
		cardManager.name = "Card" + cd.IngredientName;
		Texture tex = cardManager.GetTexture (cardRenderer);

		cm.DestroyAndNotify ();

		return tex;
	}

	public GameObject GetPlotImageObject (Texture tex, string ingredient)
	{
		GameObject cardImage = instantiator.Instantiate (CardImagePrefab);

		cardImage.name = "Card" + ingredient;
		Image card = cardImage.GetComponent<Image> ();
		// A new Material copy per image keeps the texture change off the shared prefab material
		// and any other images using it.
		Material mat = new Material (card.material);
		mat.SetTexture ("_MainTex", tex);
		card.material = mat;

		return cardImage;
	}

	private GameObject GetOrigCardGameObject (CardData cd)
	{
		GameObject cm = instantiator.Instantiate (CardPrefab);
		CardManager cardManager = cm.GetComponent<CardManager> ();
		cardManager.data = cd;
		cardManager.name = "Card" + cd.IngredientName;
		cardManager.Init ();
		return cm;
	}

	private CardData GetTempCardData (string ing)
	{
		CardData tempCardData = new CardData () { IngredientName = ing };
		// First throws if the player has no card for this ingredient.
		CardData data = game.Player.CardDatas.First (d => d.IngredientName == ing);
		tempCardData.CardLevels.Value = data.CardLevels.Value;
		tempCardData.PlatinumLevels.Value = data.PlatinumLevels.Value;

		for (int i = 0; i < data.UnlockedPieces.Count; i++) {
			tempCardData.UnlockedPieces.Add (data.UnlockedPieces [i]);
		}
		return tempCardData;
	}

	private int GiveNextPiece (CardData cd)
	{
		// Returns the lowest index below the current level's grid size that is not yet unlocked,
		// and falls back to 0 when none is free.
		for (int i = 0; i < gacha.cardGridMaxAmount (cd.CardLevels.Value); i++) {
			if (!cd.UnlockedPieces.Contains (i)) {
				return i;
			}
		}
		return 0;
	}
}
