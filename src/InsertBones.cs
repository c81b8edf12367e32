/*
 * Splices the transforms in newBones into SkinnedMeshRenderers' bone arrays right after the bone
 * at afterPath, and removes them on destroy. All paths resolve under the parent
 * ModelSkinController's transform, and modifiedRenderers records what Awake changed so that
 * OnDestroy reverts only those renderers.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace KayokoBandit
{
    public class InsertBones : MonoBehaviour
    {
        private readonly List<SkinnedMeshRenderer> modifiedRenderers = new();

        public string afterPath;
        public List<string> rendererPaths = new();
        public List<Transform> newBones = new();

        public void Awake()
        {
            var modelTransform = GetComponentInParent<ModelSkinController>().transform;
            var afterTransform = modelTransform.Find(afterPath);
            foreach (var rendererPath in rendererPaths)
            {
                var skinnedMeshRenderer = modelTransform.Find(rendererPath)?.GetComponent<SkinnedMeshRenderer>();
                if (!skinnedMeshRenderer)
                {
                    continue;
                }
                var bones = skinnedMeshRenderer.bones;
                var i = Array.IndexOf(bones, afterTransform) + 1;
                // A missing bone gives IndexOf -1, so i is 0 and the renderer stays untouched.
                if (i == 0)
                {
                    continue;
                }

                // Example: bones [A,B,C], after-bone A, newBones [X,Y]: i=1, the resize gives
                // [A,B,C,_,_], the copy moves B,C to slots 3-4, and CopyTo yields [A,X,Y,B,C].
                Array.Resize(ref bones, bones.Length + newBones.Count);
                Array.Copy(bones, i, bones, i + newBones.Count, bones.Length - newBones.Count - i);
                newBones.CopyTo(bones, i);
                skinnedMeshRenderer.bones = bones;
                modifiedRenderers.Add(skinnedMeshRenderer);
            }
        }

        public void OnDestroy()
        {
            foreach (var skinnedMeshRenderer in modifiedRenderers)
            {
                if (!skinnedMeshRenderer)
                {
                    continue;
                }
                var bones = skinnedMeshRenderer.bones;
                // Removal starts at this object's own transform, so it reverses Awake only if that
                // transform is newBones[0]; then [A,X,Y,B,C] becomes [A,B,C].
                var i = Array.IndexOf(bones, transform);
                Array.Copy(bones, i + newBones.Count, bones, i, bones.Length - i - newBones.Count);
                Array.Resize(ref bones, bones.Length - newBones.Count);
                skinnedMeshRenderer.bones = bones;
            }
            modifiedRenderers.Clear();
        }
    }
}
