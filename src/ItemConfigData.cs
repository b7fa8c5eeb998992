/*
 * Serializable record of a slot's name, its current item and the item's type.
 */
using System;

[Serializable]
public class ItemConfigData
{
    public string slotName;
    public string currentItemName;
    public ItemType itemType;
}
