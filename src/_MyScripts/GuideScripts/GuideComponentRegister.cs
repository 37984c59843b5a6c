/*
 * Registers this GameObject with GuideManager under RegistryKey on Start and removes that key when
 * destroyed.
 */
using UnityEngine;

public class GuideComponentRegister : MonoBehaviour
{
    public string RegistryKey;
    public bool ForceRegister;
    void Start()
    {
        GuideManager.instance.SetComponentForKey(RegistryKey, gameObject, ForceRegister);
    }
    void OnDestroy()
    {
        GuideManager.instance.RemoveComponentForKey(RegistryKey);
    }
}
