/*
 * Keeps SpineCharacter instances as children of this object and shows one at a time at a shared
 * position and scale. Start adjusts the scene-assigned CurrentCharacter and instantiates every
 * preloaded prefab as an inactive child named after its CharacterID. SetCharacter finds a
 * character by that name, hiding all other children, and loads the prefab through
 * Assets.LoadQuestCharacter when none matches and the id is nonzero. AdjustCurrentCharacter then
 * activates the character and applies the scale plus its VerticalOffset. RemoveCharacter only
 * hides the current one, so it stays available for later switches.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpineCharacterSwitcher : MonoBehaviour
{
    [SerializeField]
    private Vector3 positionOfCharacters;
    [SerializeField]
    private float scaleOfCharacters;

    public SpineCharacter CurrentCharacter;
    public List<SpineCharacter> PreloadedCharacters = new List<SpineCharacter>();

    /// <summary>
    /// Read from this GameObject in Start; null if there is none.
    /// </summary>
    public Animator Animator { get; private set; }

    #region

    private void Start()
    {
        Animator = GetComponent<Animator>();

        AdjustCurrentCharacter();

        foreach (SpineCharacter character in PreloadedCharacters)
        {
            // The returned instances are discarded; SetCharacter later finds them by name.
            LoadPrefab(character);
        }        
    }

    #endregion

    #region

    public void SetCharacter(int characterId)
    {
        // Same id requested again: nothing changes, and the other children keep their current
        // state.
        if (CurrentCharacter != null && CurrentCharacter.CharacterID == characterId)
        {
            return;
        }

        Transform desiredCharacter = null;
        foreach (Transform child in transform)
        {
            // Matching is by name, which LoadPrefab sets to the CharacterID string, e.g. 70012
            // becomes "70012".
            if (child.name == characterId.ToString())
            {
                desiredCharacter = child;
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }

        if (desiredCharacter != null)
        {
            CurrentCharacter = desiredCharacter.GetComponent<SpineCharacter>();
        }
        else if (characterId != 0)
        {
            // Not found among children: a new instance is loaded and parented here, so later calls
            // find it by name. A null prefab leaves CurrentCharacter null.
            CurrentCharacter = LoadPrefab(Assets.LoadQuestCharacter(characterId));
        }

        AdjustCurrentCharacter();
    }

    public void RemoveCharacter()
    {
        if (CurrentCharacter != null)
        {
            CurrentCharacter.gameObject.SetActive(false);
            CurrentCharacter = null;
        }       
    }

    private void AdjustCurrentCharacter()
    {
        if (CurrentCharacter != null)
        {
            CurrentCharacter.gameObject.SetActive(true);

            RectTransform maskTransform = CurrentCharacter.GetComponent<RectTransform>();

            maskTransform.localScale = new Vector3(scaleOfCharacters, scaleOfCharacters, scaleOfCharacters);
            // Example: position (0, -50, 0) and VerticalOffset 20 give anchored y -30; z is
            // dropped because anchoredPosition is a Vector2.
            maskTransform.anchoredPosition = new Vector3(positionOfCharacters.x, positionOfCharacters.y + CurrentCharacter.VerticalOffset, positionOfCharacters.z);
        }
    }
    #endregion

    private SpineCharacter LoadPrefab(SpineCharacter prefab)
    {
        if (prefab != null)
        {
            SpineCharacter instance = Instantiate(prefab);

            instance.name = instance.CharacterID.ToString();
            // Passing false keeps local values, so the scale and position set below are relative
            // to this switcher.
            instance.transform.SetParent(transform, false);

            instance.GetComponent<RectTransform>().localScale = new Vector3(scaleOfCharacters, scaleOfCharacters, scaleOfCharacters);
            // Base position without VerticalOffset; AdjustCurrentCharacter adds the offset when
            // the character is shown.
            instance.GetComponent<RectTransform>().anchoredPosition = positionOfCharacters;

            // Stays hidden until SetCharacter selects it.
            instance.gameObject.SetActive(false);

            return instance;
        }
        else
        {
            return null;
        }
    }
}
