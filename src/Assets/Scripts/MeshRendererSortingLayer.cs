/*
 * Copies the sorting layer and order set in the Inspector onto this object's MeshRenderer once, in
 * Awake, so later edits to these fields are not applied.
 */
using UnityEngine;

/// <summary>
/// Sets sorting information for meshRenderers
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
public class MeshRendererSortingLayer : MonoBehaviour
{
    [SerializeField, SortingLayer] private int _sortingLayerID;
    [SerializeField] private int _sortingOrder;

    void Awake()
    {
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        meshRenderer.sortingLayerID = _sortingLayerID;
        meshRenderer.sortingOrder = _sortingOrder;
    }
}
