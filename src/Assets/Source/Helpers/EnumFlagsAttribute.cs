using UnityEngine;

/// <summary>
/// EnumFlagsAttribute
///
/// Usage:
/// [EnumFlags] public PetFlags petFlags;
/// </summary>
public class EnumFlagsAttribute : PropertyAttribute
{
}
