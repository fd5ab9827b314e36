/*
 * Sets the MeshRenderer's sorting layer on Awake; an empty name keeps the existing layer.
 */
using UnityEngine;

public class SetSortingLayer : MonoBehaviour {

    public string sortingLayerName = string.Empty;

    void Awake()
    {
        if (!string.IsNullOrEmpty(sortingLayerName))
            GetComponent<MeshRenderer>().sortingLayerName = sortingLayerName;
    }
}
