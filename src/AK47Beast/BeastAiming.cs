/*
 * Each LateUpdate, turns the reflex window toward a point ConvergenceDistance ahead of the muzzle
 * and passes that distance to its shader. It then casts the laser along the muzzle and puts the
 * surface dot on the nearest hit that is not on this object.
 */
using UnityEngine;

namespace AK47Beast
{
    // No visible beam: the laser only places a surface dot whose size grows with distance.
    public class BeastAiming : MonoBehaviour
    {
        public Transform Muzzle;
        public Transform ReflexWindow, SurfaceDot;
        public float ConvergenceDistance = 50f, LaserMaxRange = 300f;
        /// <summary>
        /// Bit 2 is cleared, so raycasts skip Unity's built-in Ignore Raycast layer.
        /// </summary>
        public LayerMask HitMask = ~(1 << 2);
        public bool ReflexEnabled = true, LaserEnabled = true;
        /// <summary>
        /// Reused on every cast so the common case allocates nothing; 64 slots before the fallback
        /// below.
        /// </summary>
        private readonly RaycastHit[] hits = new RaycastHit[64];
        private MaterialPropertyBlock reflexProperties;

        public void UpdateAim()
        {
            if (Muzzle == null || ReflexWindow == null || SurfaceDot == null) return;
            ReflexWindow.gameObject.SetActive(ReflexEnabled);
            Vector3 target = Muzzle.position + Muzzle.forward * ConvergenceDistance;
            // Using transform.up as the up hint keeps the window's roll tied to the weapon rather
            // than to the world.
            ReflexWindow.rotation = Quaternion.LookRotation(
                target - ReflexWindow.position, transform.up);

            if (reflexProperties == null) reflexProperties = new MaterialPropertyBlock();
            reflexProperties.SetFloat("_ZeroDistance", Vector3.Distance(target, ReflexWindow.position));
            ReflexWindow.GetComponent<Renderer>().SetPropertyBlock(reflexProperties);
            // Hidden first, so every return below leaves the dot hidden unless a valid hit is
            // found.
            SurfaceDot.gameObject.SetActive(false);
            if (!LaserEnabled) return;

            int hitCount = Physics.RaycastNonAlloc(Muzzle.position, Muzzle.forward,
                hits, LaserMaxRange, HitMask, QueryTriggerInteraction.Ignore);
            RaycastHit[] results = hits;
            // A full buffer may have dropped the nearest hit; query all hits instead.
            if (hitCount == hits.Length)
            {
                results = Physics.RaycastAll(Muzzle.position, Muzzle.forward,
                    LaserMaxRange, HitMask, QueryTriggerInteraction.Ignore);
                hitCount = results.Length;
            }
            float nearest = float.MaxValue;
            RaycastHit best = new RaycastHit();
            bool found = false;
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit h = results[i];
                // Hits from the non-alloc buffer are unordered, so every entry is scanned for the
                // minimum; colliders in this object's own hierarchy are skipped.
                if (h.collider == null || h.collider.transform.IsChildOf(transform) || h.distance >= nearest) continue;
                nearest = h.distance; best = h; found = true;
            }
            if (!found) return;
            // A small lift along the normal keeps the dot from sinking into the surface it lies
            // on.
            SurfaceDot.position = best.point + best.normal * 0.0008f;
            SurfaceDot.rotation = Quaternion.LookRotation(best.normal);
            // Example: a hit at 100 m gives 0.003 + 0.003 = 0.006, and the default 300 m range
            // gives 0.012. The 0.018 cap is reached only at 500 m.
            float size = Mathf.Clamp(0.003f + nearest * 3e-05f, 0.003f, 0.018f);
            SurfaceDot.localScale = Vector3.one * size;
            SurfaceDot.gameObject.SetActive(true);
        }
        /// <summary>
        /// LateUpdate runs after all Update calls in the frame.
        /// </summary>
        private void LateUpdate() { UpdateAim(); }
    }
}
