/*
 * Two pieces work together here. BeastMagazineAmmo fills its default loading pattern with one
 * round class. BeastMagazineRelease lets a loose, held magazine knock the installed one out. Each
 * physics step it passes contact freshness and the hinge angle to ReleaseCycle. When that returns
 * true, it turns off collisions between the two magazines, ejects the current one and turns the
 * collisions back on 0.25 s later.
 */
using System.Collections;
using System.Collections.Generic;
using FistVR;
using UnityEngine;

namespace AK47Beast
{
    public class BeastMagazineAmmo : FVRFireArmMagazine
    {
        public override void Awake()
        {
            // One slot per unit of capacity, and each slot gets the default class for RoundType.
            FireArmRoundClass[] classes = new FireArmRoundClass[m_capacity];
            FireArmRoundClass roundClass = AM.GetDefaultRoundClass(RoundType);
            for (int i = 0; i < classes.Length; i++) classes[i] = roundClass;
            DefaultLoadingPattern = new FVRMagazineLoadingPattern { Classes = classes };
            base.Awake();
        }
    }

    /// <summary>
    /// A latch: it fires once per push, and it needs contact to stop and the hinge to swing back
    /// before it can fire again.
    /// </summary>
    public class ReleaseCycle
    {
        /// <summary>
        /// Instance id of the installed magazine, or 0 for none. A change resets the 0.25 s settle
        /// timer.
        /// </summary>
        private int magazine;
        private float installedAt;
        private bool latched;
        /// <summary>
        /// Starting far in the past counts as "no recent contact".
        /// </summary>
        private float lastContact = -10f;

        public bool Step(int current, float now, bool contact,
                         float angle, float threshold)
        {
            if (current != magazine)
            {
                magazine = current;
                installedAt = now;
            }
            if (contact) lastContact = now;
            // Unlatching needs more than 0.12 s without contact and an angle back above -5.
            if (latched && now - lastContact > 0.12f && angle > -5f) latched = false;
            // Example with threshold -16: a magazine installed 1 s ago, contact true and angle -20
            // returns true and latches. Later calls return false until the unlatch rule clears it.
            if (current == 0 || latched || now - installedAt < 0.25f
                || !contact || angle >= threshold) return false;
            latched = true;
            return true;
        }
    }

    public class BeastMagazineRelease : MonoBehaviour
    {
        public FVRFireArm FireArm;
        public HingeJoint Joint;
        public float Threshold = -16f;
        public readonly ReleaseCycle Cycle = new ReleaseCycle();
        private struct ColliderPair { public Collider a, b; }
        /// <summary>
        /// Contact counts as active only within 0.06 s of the last OnCollisionStay.
        /// </summary>
        private float lastContact = -10f;
        private FVRFireArmMagazine striker;
        private readonly List<ColliderPair> ignored = new List<ColliderPair>();

        private void OnCollisionStay(Collision hit)
        {
            Rigidbody body = hit.collider.attachedRigidbody;
            FVRFireArmMagazine mag = body == null
                ? null : body.GetComponent<FVRFireArmMagazine>();
            // Ignores magazines that are not held, the installed one, or ones already attached to
            // a firearm.
            if (mag == null || !mag.IsHeld || mag == FireArm.Magazine
                || mag.FireArm != null) return;
            striker = mag;
            lastContact = Time.time;
        }

        private void FixedUpdate()
        {
            FVRFireArmMagazine current = FireArm.Magazine;
            bool active = Time.time - lastContact < 0.06f && striker != null
                && striker.IsHeld && striker.FireArm == null && striker != current;
            if (!Cycle.Step(current == null ? 0 : current.GetInstanceID(),
                            Time.time, active, Joint.angle, Threshold)) return;
            // Step returns false when no magazine is installed, and active requires a striker, so
            // both magazines are non-null here. Collisions are turned off before the eject so the
            // outgoing magazine passes through the striker.
            List<ColliderPair> pairs = IgnorePair(current, striker);
            FireArm.EjectMag(true);
            StartCoroutine(RestorePairs(pairs));
        }

        private List<ColliderPair> IgnorePair(FVRFireArmMagazine oldMag,
                                              FVRFireArmMagazine newMag)
        {
            List<ColliderPair> pairs = new List<ColliderPair>();
            Collider[] a = oldMag.GetComponentsInChildren<Collider>();
            Collider[] b = newMag.GetComponentsInChildren<Collider>();
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < b.Length; j++)
                {
                    if (a[i].isTrigger || b[j].isTrigger) continue;
                    ColliderPair pair = new ColliderPair { a = a[i], b = b[j] };
                    Physics.IgnoreCollision(pair.a, pair.b, true);
                    pairs.Add(pair); ignored.Add(pair);
                }
            return pairs;
        }

        /// <summary>
        /// Turns back on any pairs whose delayed restore has not yet run.
        /// </summary>
        private void OnDisable()
        {
            for (int i = 0; i < ignored.Count; i++)
                if (ignored[i].a != null && ignored[i].b != null)
                    Physics.IgnoreCollision(ignored[i].a, ignored[i].b, false);
            ignored.Clear();
        }

        private IEnumerator RestorePairs(List<ColliderPair> pairs)
        {
            yield return new WaitForSeconds(0.25f);
            for (int i = 0; i < pairs.Count; i++)
            {
                if (pairs[i].a != null && pairs[i].b != null)
                    Physics.IgnoreCollision(pairs[i].a, pairs[i].b, false);
                // ColliderPair is a struct, so Remove matches the pair by its two field values.
                ignored.Remove(pairs[i]);
            }
        }
    }
}
