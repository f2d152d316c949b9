using UnityEngine;

namespace CuteRPGPack
{
    // =============================================================================
    // PlayerIdentity.cs
    // Marks the human player's character. HUD scripts (LevelUI, PlayerStatsUI,
    // MonsterTitleUI, SkillBarUI) find the player through Instance and read its
    // other components with GetComponent; CharacterStateMachine checks for it
    // so only the player's hits mark monsters as attacked by the player.
    //
    // Key notes:
    //   - Instance is set in Awake, so it is ready in every Start.
    //   - Instance is cleared when this component is destroyed.
    // =============================================================================
    public class PlayerIdentity : MonoBehaviour
    {
        public static PlayerIdentity Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }
    }
}
