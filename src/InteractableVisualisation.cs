using UnityEngine;
using UnityEngine.UI;

public class InteractableVisualisation : MonoBehaviour
{
    public bool currentlyInteracting;

    public Image Crosshair;
    public Texture2D defaultCrosshair;
    public Texture2D interactCrosshair;

    private void Update()
    {
        // Rebuilds a sprite from the texture every frame, so changing the textures or the flag
        // takes effect on the next frame.
        if (currentlyInteracting) Crosshair.sprite = Sprite.Create(interactCrosshair,new Rect(0,0,interactCrosshair.width,interactCrosshair.height),new Vector2(0.5f,0.5f));
        else Crosshair.sprite = Sprite.Create(defaultCrosshair,new Rect(0, 0, defaultCrosshair.width, defaultCrosshair.height),new Vector2(0.5f, 0.5f));
    }


}
