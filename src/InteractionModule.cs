using UnityEngine;

/// <summary>
/// Serializable group linking a tag to its panel, materials and prefabs.
/// </summary>
[System.Serializable]
public class InteractionModule
{
    public string tag;            
    //nome para UI/export           
    public string displayName; 
    //painel UI do módulo
    public GameObject panel;
    //materiais associados
    public MaterialItem[] materials;
    //prefabs associados
    public GameObject[] prefabs;
    public string moduleName;
}
