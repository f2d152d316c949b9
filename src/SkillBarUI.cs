/*
 * Drives the skill bar for the player found through PlayerIdentity.Instance in Start. Clicking a
 * slot asks the player's CharacterStateMachine to use that slot's index. OnSkillUsed starts a
 * per-slot cooldown overlay that fades out while it counts down. OnClassChanged relabels slots
 * with the attack clip names of the current weapon class. Awake sizes one countdown handle per
 * slot and hides every overlay before any cooldown can start.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CuteRPGPack
{
    /// <summary>
    /// Per-slot UI references, filled in the Inspector; array position equals skill index.
    /// </summary>
    [System.Serializable]
    public class SkillSlotUI
    {
        [Tooltip("CanvasGroup on the cooldown panel")]
        public CanvasGroup cooldownGroup;
        public TMP_Text cooldownText;
        public TMP_Text skillNameText;

        [Tooltip("Clickable slot root (Raycast Target must be true)")]
        public GameObject slotRoot;
    }

    public class SkillBarUI : MonoBehaviour
    {
        [SerializeField] private SkillSlotUI[] slots;
        /// <summary>
        /// Overlay alpha at the start of a cooldown; it falls linearly to zero.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float activeAlpha = 0.8627451f;

        private CharacterStateMachine _stateMachine;
        private IWeaponClassProvider _classProvider;
        private Coroutine[] _countdowns;

        private void Awake()
        {
            _countdowns = new Coroutine[slots.Length];

            foreach (SkillSlotUI slot in slots)
            {
                if (slot.cooldownGroup != null)
                    slot.cooldownGroup.alpha = 0f;
            }
        }

        private void Start()
        {
            _stateMachine = PlayerIdentity.Instance?.GetComponent<CharacterStateMachine>();
            _classProvider = PlayerIdentity.Instance?.GetComponent<WeaponClassProvider>();

            if (_stateMachine != null)
            {
                _stateMachine.OnSkillUsed += HandleSkillUsed;

                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i].slotRoot == null)
                        continue;

                    // Each listener needs its own copy; capturing i directly would hand every slot
                    // the loop's final value.
                    int idx = i;
                    var trigger = slots[i].slotRoot.GetComponent<EventTrigger>();
                    if (trigger == null)
                        trigger = slots[i].slotRoot.AddComponent<EventTrigger>();

                    // A new PointerClick entry is appended; entries already on the trigger are
                    // kept.
                    var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                    entry.callback.AddListener(_ => _stateMachine.RequestSkill(idx));
                    trigger.triggers.Add(entry);
                }
            }

            if (_classProvider != null)
            {
                _classProvider.OnClassChanged += HandleClassChanged;

                // Events are not replayed, so the current class is applied once by hand.
                if (_classProvider.Current != null)
                    HandleClassChanged(_classProvider.Current);
            }
        }

        private void OnDestroy()
        {
            if (_stateMachine != null)
                _stateMachine.OnSkillUsed -= HandleSkillUsed;

            if (_classProvider != null)
                _classProvider.OnClassChanged -= HandleClassChanged;
        }

        private void HandleSkillUsed(int index, float cooldown)
        {
            // Indices past the slot count and zero or negative cooldowns are ignored. A new
            // cooldown on a busy slot replaces the running one.
            if (index >= slots.Length || cooldown <= 0f) return;
            if (_countdowns[index] != null)
                StopCoroutine(_countdowns[index]);
            _countdowns[index] = StartCoroutine(CooldownRoutine(index, cooldown));
        }

        private void HandleClassChanged(IWeaponClass weaponClass)
        {
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i].skillNameText == null) continue;

                // A slot without a clip shows its 1-based number; slot 0 shows "1".
                bool hasClip = weaponClass?.AttackClips != null
                    && i < weaponClass.AttackClips.Length
                    && weaponClass.AttackClips[i] != null;

                slots[i].skillNameText.text = hasClip
                    ? weaponClass.AttackClips[i].name
                    : (i + 1).ToString();
            }
        }

        private IEnumerator CooldownRoutine(int index, float duration)
        {
            SkillSlotUI slot = slots[index];
            float remaining = duration;
            int lastTick = -1;

            while (remaining > 0f)
            {
                // Example: duration 2 and 1 s remaining give rate 0.5, so alpha is 0.5 *
                // activeAlpha.
                float rate = remaining / duration;
                if (slot.cooldownGroup != null)
                    slot.cooldownGroup.alpha = rate * activeAlpha;
                if (slot.cooldownText != null)
                {
                    // The tick changes once per tenth of a second, so the text is rewritten about
                    // ten times a second instead of every frame.
                    int tick = Mathf.CeilToInt(remaining * 10f);
                    if (tick != lastTick)
                    {
                        slot.cooldownText.text = remaining.ToString("F1");
                        lastTick = tick;
                    }
                }
                yield return null;
                // Subtracting after the yield lets the first frame show the full duration.
                remaining -= Time.deltaTime;
            }

            if (slot.cooldownGroup != null)
                slot.cooldownGroup.alpha = 0f;
            if (slot.cooldownText != null)
                slot.cooldownText.text = string.Empty;
            _countdowns[index] = null;
        }
    }
}
