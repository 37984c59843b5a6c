/*
 * Holds references to a card preview's shard and wrestler images.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardPreview : MonoBehaviour
{
    public Image shardImage;
    public Image wrestlerImage;
}
