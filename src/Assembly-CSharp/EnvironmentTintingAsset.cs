/*
 * Asset data that pairs six named tint colors with a shader mode and a blend mode. It only stores
 * values.
 */
using System;
using UnityEngine;

public class EnvironmentTintingAsset : ScriptableObject
{
    public EnvironmentTintingAsset.TintingSet tintingSet;
    public EnvironmentTintingAsset.ShaderMode shaderMode;
    public BlendModes.BlendMode blendMode;

    public enum ShaderMode
    {
        Normal,
        Overlay,
        Screen,
        Multiply
    }
    
    /// <summary>
    /// Serializable lets Unity save the struct's colors inside the asset and edit them in the
    /// Inspector.
    /// </summary>
    [Serializable]
    public struct TintingSet
    {
        public Color AquaTint;
        public Color BlueTint;
        public Color GreenTint;
        public Color OrangeTint;
        public Color PatrioticTint;
        public Color PurpleTint;
    }
}
