/*
 * On Awake, resolves each entry of paths under the parent ModelSkinController's transform, gathers
 * the DynamicBoneColliders found there and appends them to every DynamicBone on this object.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KayokoBandit
{
    public class AddDynamicColliders : MonoBehaviour
    {
        public List<string> paths = new();

        public void Awake()
        {
            var modelTransform = GetComponentInParent<ModelSkinController>().transform;
            var colliders = new List<DynamicBoneCollider>();
            foreach (var path in paths)
            {
                var other = modelTransform.Find(path);

                // Unmatched paths are skipped, and a repeated path adds its colliders twice.
                if (other)
                {
                    colliders.AddRange(other.GetComponents<DynamicBoneCollider>());
                }
            }
            foreach (var bone in GetComponents<DynamicBone>())
            {
                bone.m_Colliders.AddRange(colliders);
            }
        }
    }
}
