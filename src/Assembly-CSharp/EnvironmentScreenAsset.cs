/*
 * Asset data for a screen: a sprite list with a frame length, tiling and scroll flags with a
 * scroll velocity, and an optional prefab to tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnvironmentScreenAsset : ScriptableObject
{
    public List<Sprite> sprites;
    public float frameLength;
    public bool tiles;
    public bool scrolls;
    public float scrollVelocity;
    
    [Tooltip("For more complex screen behavior, set a prefab to tile.")]
    public GameObject contentPrefab;
}
