/*
 * Picks one sprite at random from the editor-assigned array when the object starts. It shows that
 * sprite on the attached UI Image and resizes the RectTransform to the sprite's pixel rect.
 */
using UnityEngine;

public class RandomImageController : MonoBehaviour
{
    [SerializeField]
    private Sprite[] Sprites;

    // Cached components
    private UnityEngine.UI.Image Image;
    private RectTransform RectTransform;

    // Start is called before the first frame update
    void Start()
    {
        Image = GetComponent<UnityEngine.UI.Image>();
        if (Image == null)
        {
            Debug.LogError("Failed to get image component");
            return;
        }

        RectTransform = GetComponent<RectTransform>();
        if (RectTransform == null)
        {
            Debug.LogError("Failed to get component RectTransform");
            return;
        }

        // Select random from sprites
        if (Sprites != null && Sprites.Length > 0)
        {
            // With a null or empty Sprites array nothing is changed, so the image keeps its editor
            // sprite and size.
            var sprite = Sprites[MathUtil.Random.Next(Sprites.Length)];
            Image.sprite = sprite;
            RectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }
}
