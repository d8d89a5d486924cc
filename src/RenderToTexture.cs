/*
 * Renders an object into a new 142-pixel square texture through a dedicated camera. The content
 * node is shown only while that camera renders.
 */
using UnityEngine;

public class RenderToTexture : MonoBehaviour {
	[SerializeField] Camera m_imageCamera;
	[SerializeField] Transform ContentNode;
	private const int ImageSize = 142;

	public Texture RenderFromCamera(GameObject g) {
		g.transform.SetParent(ContentNode, false);
		ContentNode.gameObject.SetActive(true);
		RenderTexture texture = new RenderTexture(ImageSize, ImageSize, 16);
		m_imageCamera.targetTexture = texture;
		m_imageCamera.Render();
		m_imageCamera.targetTexture = null;
		ContentNode.gameObject.SetActive(false);
		return texture;
	}
}
