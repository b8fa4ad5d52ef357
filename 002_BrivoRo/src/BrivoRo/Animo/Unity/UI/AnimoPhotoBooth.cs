/*
 * Shows one character model in a photo booth, chosen by TargetHuskId, and drives its booth state
 * each frame. Update first swaps the model when the target has changed and CanSwap allows it. It
 * then passes PhotoBoothState to the character and, as an integer, to the Animator. Spawned models
 * are cached by husk id and only deactivated when swapped out, so going back to an earlier id
 * reuses that instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRo.Animo.Unity.UI
{
    public class AnimoPhotoBooth : MonoBehaviour
    {
        public Camera Camera;
        public Transform Root;
        public CharacterAnimation CurrentCharacter;

        [ReadOnly]
        public int? TargetHuskId;
        public PhotoBoothStates PhotoBoothState;

        [Header("Animation")]
        public Animator Animator;
        [AnimatorParameter]
        public int PhotoBoothStateNumber;

        public bool CanSwap;

        readonly Dictionary<int, CharacterAnimation> _spawnedCharacters = new Dictionary<int, CharacterAnimation>();

        void Update()
        {
            UpdateModelIfNecessary();
            if (!CurrentCharacter)
                return;

            CurrentCharacter.PhotoBoothState = PhotoBoothState;
            Animator.TrySetInteger(PhotoBoothStateNumber, (int)PhotoBoothState);
        }

        void UpdateModelIfNecessary()
        {
            var huskId = CurrentCharacter ? CurrentCharacter.HuskId : (int?)null;
            // Nothing changes when the target and the shown model match, including when both are
            // null.
            if (TargetHuskId == huskId)
                return;

            if (!CanSwap)
                return;

            if (CurrentCharacter)
            {
                CurrentCharacter.gameObject.SetActive(false);
                CurrentCharacter = null;
            }

            if (TargetHuskId == null)
                return;

            CurrentCharacter = _spawnedCharacters.TryGetValue(TargetHuskId.Value, out var c) ? c : null;
            // With no prefab, CurrentCharacter stays null and the booth shows nothing. The lookup
            // then repeats every frame while the ids differ.
            if (CurrentCharacter == null)
            {
                var prefab = PrefabLibrary.Instance.GetHuskPrefab(TargetHuskId);
                if (prefab != null)
                {
                    CurrentCharacter = Instantiate(prefab, Root);
                    CurrentCharacter.InitializePhotoBooth(TargetHuskId.Value);
                    _spawnedCharacters.Add(TargetHuskId.Value, CurrentCharacter);
                }
            }

            if (CurrentCharacter)
            {
                CurrentCharacter.gameObject.SetActive(true);
            }
        }

        public void OnCosmeticChanged()
        {
            if (CurrentCharacter)
                CurrentCharacter.OnCosmeticChanged();
        }
    }
}
