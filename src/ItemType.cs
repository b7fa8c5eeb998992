/// <summary>
/// What a configured item changes: a renderer's material or the active furniture variant. Stored
/// by index in the scene, so new values go at the end.
/// </summary>
public enum ItemType
{
    Material,
    Furniture
}
