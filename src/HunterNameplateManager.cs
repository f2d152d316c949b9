using TMPro;
using UnityEngine;

// =============================================================================
// HunterNameplateManager.cs
// Scene singleton that makes the world-space name labels shown above Hunters.
// HunterBrain asks for one in Start, then places, colours, fills and destroys
// it itself.
//
// Key notes:
//   - Each nameplate is a TextMeshPro (world-space) object parented to this
//     manager, keeping the hierarchy tidy.
//   - The text uses TextMeshPro's default font asset.
// =============================================================================
public class HunterNameplateManager : MonoBehaviour
{
    // -------------------------------------------------------------------------
    // Appearance
    // -------------------------------------------------------------------------
    [Header("Appearance")]
    [Tooltip("World-space font size of each nameplate.")]
    [SerializeField] private float fontSize = 3f;

    public static HunterNameplateManager Instance { get; private set; }

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    // Creates an empty nameplate under this manager and returns its text.
    public TMP_Text CreateNameplate()
    {
        GameObject go = new GameObject("Nameplate");
        go.transform.SetParent(transform, false);

        TextMeshPro text = go.AddComponent<TextMeshPro>();
        text.fontSize  = fontSize;
        text.alignment = TextAlignmentOptions.Center;
        return text;
    }
}
