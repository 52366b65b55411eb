/*
 * Fades a canopy sprite see-through while the player stands beneath it, and sways it gently; Start
 * caches the renderer and color that LateUpdate reuses each frame.
 */
using UnityEngine;

namespace EmberGrove
{
    public sealed class GroveCanopy : MonoBehaviour
    {
        public Transform Player;
        public float Seed;
        private SpriteRenderer surface;
        /// <summary>
        /// Keeps the starting RGB; only alpha is changed.
        /// </summary>
        private Color tint;
        private void Start() { surface = GetComponent<SpriteRenderer>(); tint = surface.color; }
        private void LateUpdate()
        {
            if (surface == null || Player == null) return;
            Vector3 local = Player.position - transform.position;
            float height = surface.bounds.size.y, width = surface.bounds.size.x;
            // Under means 0.15 to height plus 0.3 above the pivot, and within 45% of the full width
            // each side.
            bool under = local.y > 0.15f && local.y < height + 0.3f && Mathf.Abs(local.x) < width * 0.45f;
            // Alpha moves at most 3 per second, so going from 1 down to 0.32 takes about 0.23
            // seconds.
            tint.a = Mathf.MoveTowards(tint.a, under ? 0.32f : 1f, Time.deltaTime * 3f);
            surface.color = tint;
            // Sways between -0.55 and 0.55 degrees, with Seed offsetting the phase.
            transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Sin(Time.time * 0.7f + Seed) * 0.55f);
        }
    }
}
