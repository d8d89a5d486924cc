using UnityEngine;
using System;
using UniRx;
using UniRx.Triggers;

[Serializable]
public class SpriteReactiveProperty : ReactiveProperty<Sprite>{}

/// <summary>
/// Crops the source sprite so this image shows the part of it that sits under its own rect inside
/// the parent, as if the parent were showing the whole sprite.
/// </summary>
public class ParentMask : MonoBehaviour
{
	public SpriteReactiveProperty sourceTexture = new SpriteReactiveProperty();
	private RectTransform parentTransform;
	private RectTransform myTransform;
	
	void Awake()
	{
		myTransform = GetComponent<RectTransform>();
		// Needs a RectTransform parent; Awake throws when the parent has none.
		parentTransform = transform.parent.GetComponent<RectTransform>();
		var myImage = GetComponent< UnityEngine.UI.Image >();

		sourceTexture
			.Where(t => t != null)
			.Subscribe(s => {
				myImage.sprite = CreateSprite(s);
			}).AddTo(this);		
	}

	public Sprite CreateSprite(Sprite source)
	{
		//get properties of the source
		var sourceRect = source.rect;
		var sourceW = sourceRect.width;
		var sourceH = sourceRect.height;
		var textureW = source.texture.width;
		var textureH = source.texture.height;

		//calculate rect position for new Sprite
		var spriteWidth = myTransform.sizeDelta.x/parentTransform.sizeDelta.x*sourceW;
		var spriteHeight = myTransform.sizeDelta.y/parentTransform.sizeDelta.y*sourceH;
		var parentRect = parentTransform.rect;
		var pivot = myTransform.pivot;
		// The child's offset from the parent's left edge, less the pivot share of its own width,
		// is mapped to source pixels and added to the sprite's origin in the texture.
		var x = sourceRect.x + ((myTransform.localPosition.x - parentTransform.rect.x - pivot.x*myTransform.sizeDelta.x) / parentRect.width * sourceW);
		var y = sourceRect.y + ((myTransform.localPosition.y - parentTransform.rect.y - pivot.y*myTransform.sizeDelta.y) / parentRect.height * sourceH);
		//make sure we don't go out of source bounds
		x = Mathf.Max(0, Mathf.Min(x, textureW));
		y = Mathf.Max(0, Mathf.Min(y, textureH));
		spriteWidth = Mathf.Min(textureW - x, spriteWidth);
		spriteHeight = Mathf.Min(textureH - y, spriteHeight);
		var spriteRect = new Rect(x, y, spriteWidth, spriteHeight);
		//create new Sprite
		return Sprite.Create(source.texture, spriteRect, new Vector2(0.5f, 0.5f), 128f);
	}
}
