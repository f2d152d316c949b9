/*
 * Makes a canvas Image a save button by attaching UIFeedback, whose click calls Save. Save only
 * logs a warning that saving needs the Unity Editor. Static helpers work on a character hierarchy.
 * They snapshot and restore active flags in depth-first order and remove inactive branches or
 * objects with a given name. They also strip non-UnityEngine scripts, particle systems and audio
 * sources. Name helpers resolve the prefab name or build one of the form CharacterN_Prefab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CuteRPGPack
{
    public class PrefabSaver : MonoBehaviour
    {
        [Header("Save Settings")]
        [Tooltip("Destination folder inside the project (must start with 'Assets').")]
        [SerializeField] private string folderPath = "Assets/Prefabs/Characters";
        [Tooltip("Prefab name. Leave empty for auto-naming: Character1_Prefab, Character2_Prefab ...")]
        [SerializeField] private string prefabName = "";

        [Header("Character")]
        [Tooltip("Root GameObject of the character to save.")]
        [SerializeField] private GameObject characterRoot;
        [Tooltip("ON: all components kept.\nOFF: custom scripts, particles and audio sources are removed.")]
        [SerializeField] private bool keepComponents = false;

        [Header("UI")]
        [Tooltip("Icon in the Canvas that triggers the save.")]
        [SerializeField] private Image saveButton;

        /// <summary>
        /// Number used by FindFreeAutoName; starts at 1, giving Character1_Prefab.
        /// </summary>
        private int _autoIndex = 1;

        private void Start()
        {
            if (saveButton == null) return;

            // An existing UIFeedback on the button is reused; otherwise one is added.
            var feedback = saveButton.GetComponent<UIFeedback>() ?? saveButton.gameObject.AddComponent<UIFeedback>();
            feedback.SetOnClick(Save);
        }

        private void Save()
        {
            Debug.LogWarning("[PrefabSaver] Prefab saving requires the Unity Editor.");
        }

        /// <summary>
        /// Pre-order list: for a root with child A (which has A1) and child B, the flags are stored
        /// as root, A, A1, B.
        /// </summary>
        private static List<bool> SnapshotActiveStates(Transform root)
        {
            var states = new List<bool>();
            CollectActiveStates(root, states);
            return states;
        }

        private static void CollectActiveStates(Transform t, List<bool> states)
        {
            states.Add(t.gameObject.activeSelf);
            foreach (Transform child in t)
                CollectActiveStates(child, states);
        }

        /// <summary>
        /// The walk uses the same pre-order as the snapshot, so the hierarchy shape must match it.
        /// The ref index carries position across recursion. Nodes beyond the list's end keep their
        /// current state.
        /// </summary>
        private static void RestoreActiveStates(Transform t, List<bool> states, ref int index)
        {
            if (index < states.Count)
                t.gameObject.SetActive(states[index++]);
            foreach (Transform child in t)
                RestoreActiveStates(child, states, ref index);
        }

        private string ResolvedName()
        {
            // A name of only spaces counts as empty and falls back to the auto name.
            string trimmed = prefabName != null ? prefabName.Trim() : string.Empty;
            if (!string.IsNullOrEmpty(trimmed))
                return trimmed;
            return FindFreeAutoName();
        }

        private string FindFreeAutoName()
        {
            return $"Character{_autoIndex}_Prefab";
        }

        private static bool IsAutoName(string name)
        {
            // Any name with this prefix and suffix matches, not only numbered ones.
            return name.StartsWith("Character") && name.EndsWith("_Prefab");
        }

        private static void RemoveInactiveChildren(Transform parent)
        {
            // Inactive children are collected first and destroyed afterwards, because destroying
            // while enumerating the Transform would change the child list. An inactive child goes
            // with its whole subtree.
            var toRemove = new List<GameObject>();
            foreach (Transform child in parent)
            {
                if (!child.gameObject.activeSelf)
                    toRemove.Add(child.gameObject);
                else
                    RemoveInactiveChildren(child);
            }

            foreach (var child in toRemove)
                DestroyImmediate(child);
        }

        private static void RemoveNamedObject(Transform parent, string objectName)
        {
            var found = new List<Transform>();
            FindByName(parent, objectName, found);
            foreach (var node in found)
                DestroyImmediate(node.gameObject);
        }

        private static void FindByName(Transform parent, string objectName, List<Transform> results)
        {
            foreach (Transform child in parent)
            {
                // A match is not searched further, so its descendants are not collected separately
                // before the whole match is destroyed.
                if (string.Equals(child.name, objectName, StringComparison.OrdinalIgnoreCase))
                    results.Add(child);
                else
                    FindByName(child, objectName, results);
            }
        }

        private static void StripUnwantedComponents(GameObject root)
        {
            var toRemove = new List<Component>();
            foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (mb == null) continue;
                var ns = mb.GetType().Namespace;
                // A script in the global namespace has a null namespace and is removed;
                // UnityEngine.UI components such as Image stay. Inactive objects are included
                // because of the true argument.
                if (ns == null || !ns.StartsWith("UnityEngine"))
                    toRemove.Add(mb);
            }

            foreach (var ps in root.GetComponentsInChildren<ParticleSystem>(true))
                if (ps != null) toRemove.Add(ps);
            foreach (var psr in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
                if (psr != null) toRemove.Add(psr);

            foreach (var src in root.GetComponentsInChildren<AudioSource>(true))
                if (src != null) toRemove.Add(src);

            foreach (var c in toRemove)
                if (c != null) DestroyImmediate(c);
        }

        private void EnsureFolder()
        {
        }
    }
}
