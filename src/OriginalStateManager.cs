/*
 * At scene start, records each configured item's current material or furniture index as its
 * original.
 */
using UnityEngine;

public class OriginalStateManager : MonoBehaviour
{
    private void Start()
    {
        if (ProjectConfigurationManager.Instance != null)
        {
            ProjectConfigurationManager.Instance.SaveOriginalState();
        }
    }
}
