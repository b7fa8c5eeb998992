/*
 * Pairs a material with a texture scale (default 1) as one selectable entry.
 */
using UnityEngine;

[System.Serializable]
public class MaterialItem
{
    public Material material;

    public float textureScale = 1f;
}
