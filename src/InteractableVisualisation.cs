using UnityEngine;
using UnityEngine.UI;

public class InteractableVisualisation : MonoBehaviour
{
    public bool currentlyInteracting;

    public Image Crosshair;
    public Texture2D defaultCrosshair;
    public Texture2D interactCrosshair;

    private Sprite interactSprite;
    private Sprite defaultSprite;

    private void Update()
    {
        // Builds a sprite once for each texture, and again only when that texture is changed, so
        // changing the textures or the flag takes effect on the next frame.
        if (interactSprite == null || interactSprite.texture != interactCrosshair) interactSprite = Sprite.Create(interactCrosshair,new Rect(0,0,interactCrosshair.width,interactCrosshair.height),new Vector2(0.5f,0.5f));
        if (defaultSprite == null || defaultSprite.texture != defaultCrosshair) defaultSprite = Sprite.Create(defaultCrosshair,new Rect(0, 0, defaultCrosshair.width, defaultCrosshair.height),new Vector2(0.5f, 0.5f));
        Crosshair.sprite = currentlyInteracting ? interactSprite : defaultSprite;
    }


}
