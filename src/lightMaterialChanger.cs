/*
 * Each frame, shows onMaterial while the light is enabled and brighter than offThreashold.
 * Otherwise it shows offMaterial, for example when the light is switched off.
 */
using UnityEngine;

public class lightMaterialChanger : MonoBehaviour
{
    public Material onMaterial;
    public Material offMaterial;
    public Light lightSource;
    public float offThreashold = 8000;
    private Renderer renderer;

    void Start()
    {
        renderer = GetComponent<Renderer>();
    }

    void Update()
    {
        if (lightSource.intensity > offThreashold && lightSource.enabled)
        {
            renderer.material = onMaterial;
        }
        else
        {
            renderer.material = offMaterial;
        }
    }
}
