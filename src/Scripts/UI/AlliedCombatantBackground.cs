using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class AlliedCombatantBackground : MonoBehaviour
{
}
