/*
 * Gives each renderer a copy of its shared material. A static cache keeps one copy per source
 * material, so objects that start from the same material share that copy instead of the asset.
 */
using UnityEngine;
using System.Collections.Generic;

public class SharedMaterialReinstantiater : MonoBehaviour {
     
    static readonly Dictionary<Material, Material> _cache = new Dictionary<Material, Material>();
     
    private void Awake() {
        var theRenderer = GetComponent<Renderer>();
        Material newMaterial;
        if (!_cache.TryGetValue(theRenderer.sharedMaterial, out newMaterial)) {
            newMaterial = new Material(theRenderer.sharedMaterial);
            Debug.Log("Found new material " + theRenderer.sharedMaterial.name);
            _cache.Add(theRenderer.sharedMaterial, newMaterial);
        }
        theRenderer.sharedMaterial = newMaterial;
    }
}
