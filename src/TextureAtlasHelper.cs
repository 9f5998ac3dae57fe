/*
 * Holds an atlas texture and its tile grid size, four by four by default.
 */
using UnityEngine;

public class TextureAtlasHelper : MonoBehaviour
{
	[SerializeField] private Texture2D texture;
	[SerializeField] private int _horizontalTiles = 4;
	[SerializeField] private int _verticalTiles = 4;

	private void OnDrawGizmos()
    {
    }
}
