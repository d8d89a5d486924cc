/*
 * Each frame copies the text of the assigned TextMesh into this object's own TextMesh.
 */
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class TextMeshShadow : MonoBehaviour
{
    public TextMesh text;
    private TextMesh shadowMesh;

    private void Awake()
    {
        shadowMesh = GetComponent<TextMesh>();
    }

    void Update()
    {
        shadowMesh.text = text.text;
    }
}
