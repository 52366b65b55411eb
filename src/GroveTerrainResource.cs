/*
 * On destruction, destroys the shared mesh and material of this object's MeshFilter and
 * MeshRenderer, skipping any missing component.
 */
using UnityEngine;

namespace EmberGrove
{
    public sealed class GroveTerrainResource : MonoBehaviour
    {
        private void OnDestroy()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            MeshRenderer rend = GetComponent<MeshRenderer>();
            if (filter != null) Destroy(filter.sharedMesh);
            if (rend != null) Destroy(rend.sharedMaterial);
        }
    }
}
