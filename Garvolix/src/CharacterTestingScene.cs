/*
 * Test scene that lists characters as buttons and shows the chosen one as a model under holder.
 * Start loads a TestGameProfile first, because the quest and manager buttons take their names and
 * profiles from it. It then clones the blue, yellow and green template buttons for the default
 * players, the quest character prefabs and the manager profiles, and hides the templates. Each
 * Display method instantiates a model, swaps it into current, destroys the previous one and
 * toggles the QC and dress-up buttons. The Play methods send an animation to whichever of
 * SpineCharacter or SpineAvatar the current model carries.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

public class CharacterTestingScene : MonoBehaviour
{
    [SerializeField]
    Text characterId;
    [SerializeField]
    Button yellowButton;
    [SerializeField]
    Button greenButton;
    [SerializeField]
    Button blueButton;
    [SerializeField]
    Transform holder;
    [SerializeField]
    Button qcButton;
    [SerializeField]
    Button dressUpButton;

    /// <summary>
    /// The one model on display; it stays null until the first Display call, so calling any Play
    /// method before that throws a NullReferenceException.
    /// </summary>
    Transform current;
    TestGameProfile profile;

    public CharacterTestingScene()
    {
    }

    public void Start()
    {
        // The profile must be loaded before the quest and manager loaders, which read names and
        // profiles from it.
        profile = new TestGameProfile();
        profile.Load();
        LoadPlayerCharacters();

        LoadQuestCharacters();
        LoadManagers();
    }

    void LoadQuestCharacters()
    {
        GameObject[] characters = Assets.LoadAll<GameObject>("Characters/QuestCharacters");
        foreach (GameObject go in characters)
        {
            GameObject tmp = go;
            SpineCharacter character = tmp.GetComponent<SpineCharacter>();
            if (character != null)
            {
                // The button label comes from the profile looked up by CharacterID, while the
                // listener receives the prefab's own object name, because DisplayQuestCharacter
                // builds the resource path from that name.
                string name = character.gameObject.name;
                Button b = Instantiate(yellowButton);
                // name is a new local on each iteration, so every listener keeps its own prefab
                // name.
                b.onClick.AddListener(() => DisplayQuestCharacter(name));
                b.transform.Find("Text").GetComponent<Text>().text = profile.GetProfile<CharacterProfile>(character.CharacterID).Name;
                // Passing false keeps the clone's local layout values relative to the template's
                // parent, so the clone sits in the same container as the template.
                b.transform.SetParent(yellowButton.transform.parent, false);
                b.name = character.CharacterID + " " + profile.GetProfile<CharacterProfile>(character.CharacterID).Name;
            }
        }
        // The template is hidden only after cloning; the clones were copied while it was active,
        // so they stay visible.
        yellowButton.gameObject.SetActive(false);
    }

    void LoadManagers()
    {
        List<Profile> managers = profile.GetAllProfiles<ManagerProfile>();
        foreach (Profile mp in managers)
        {
            // The id is copied into a local so each listener captures the id of its own manager.
            int id = mp.ProfileId;
            Button b = Instantiate(greenButton);
            b.onClick.AddListener(() => DisplayManager(id));
            b.transform.Find("Text").GetComponent<Text>().text = "Manager " + mp.Name;
            b.transform.SetParent(greenButton.transform.parent, false);
            b.name = mp.Name;
        }
        greenButton.gameObject.SetActive(false);
    }

    void LoadPlayerCharacters()
    {
        // b is reused for the second clone; each listener is bound to a constant, true for male
        // and false for female.
        Button b = Instantiate(blueButton);
        b.onClick.AddListener(() => DisplayDefaultPlayer(true));
        b.transform.Find("Text").GetComponent<Text>().text = "Male Player";
        b.transform.SetParent(blueButton.transform.parent, false);
        b.name = "Male Player";
        b = Instantiate(blueButton);
        b.onClick.AddListener(() => DisplayDefaultPlayer(false));
        b.transform.Find("Text").GetComponent<Text>().text = "Female Player";
        b.transform.SetParent(blueButton.transform.parent, false);
        b.name = "Female Player";
        blueButton.gameObject.SetActive(false);
    }

    void DisplayQuestCharacter(string name)
    {
        Transform tmp = Instantiate<Transform>(Assets.Load<Transform>("Characters/QuestCharacters/" + name));
        if (tmp != null)
        {
            tmp.SetParent(holder, false);
            // The new model is parented before the old one is destroyed. Unity's Destroy takes
            // effect at the end of the frame.
            if (current != null)
            {
                Destroy(current.gameObject);
            }
            current = tmp;
            current.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            // Vertical position is -300 plus the prefab's VerticalOffset, so an offset of 50 gives
            // -250. Assigning a Vector2 sets z to 0.
            current.localPosition = new Vector2(0, -300 + current.GetComponent<SpineCharacter>().VerticalOffset);
        }
        dressUpButton.gameObject.SetActive(false);
        qcButton.gameObject.SetActive(true);
        // The label is set outside the null check, so it shows the name even when no model was
        // created.
        characterId.text = name;
    }

    void DisplayManager(int id)
    {
        SpineAvatar tmp = Instantiate<SpineAvatar>(Assets.Load<SpineAvatar>("Characters/Prefabs/AvatarModel"));
        if (tmp != null)
        {
            tmp.transform.SetParent(holder, false);
            var player = profile.GetProfile<ManagerProfile>(id);
            tmp.LoadManager(player);
            if (current != null)
            {
                Destroy(current.gameObject);
            }
            current = tmp.transform;
            // Avatar models use scale 25 with z at -50, unlike the 0.4 scale used for quest
            // characters.
            current.localScale = new Vector3(25, 25, 1);
            current.localPosition = new Vector3(0, -400, -50);
            // Unlike the other Display methods, the label is updated only when the model was
            // created.
            characterId.text = player.Name + " (" + id + ")";
        }
        dressUpButton.gameObject.SetActive(false);
        qcButton.gameObject.SetActive(false);
    }

    void DisplayDefaultPlayer(bool isMale)
    {
        CharacterLook look = isMale ? CharacterLook.CreateDefaultMaleLook() : CharacterLook.CreateDefaultFemaleLook();
        SpineAvatar tmp = Instantiate<SpineAvatar>(Assets.Load<SpineAvatar>("Characters/Prefabs/AvatarModel"));
        if (tmp != null)
        {
            tmp.transform.SetParent(holder, false);
            tmp.LoadLook(look);
            if (current != null)
            {
                Destroy(current.gameObject);
            }
            current = tmp.transform;
            current.localScale = new Vector3(25, 25, 1);
            current.localPosition = new Vector2(0, -400);
        }
        dressUpButton.gameObject.SetActive(true);
        qcButton.gameObject.SetActive(false);
        characterId.text = isMale ? "Male Player" : "Female Player";
    }

    /// <summary>
    /// SpineCharacter is checked first and SpineAvatar second, so a model carrying both gets the
    /// SpineCharacter animation, and a model with neither gets no animation. The other Play methods
    /// follow the same order.
    /// </summary>
    public void PlayIdle()
    {
        if (current.GetComponent<SpineCharacter>() != null)
        {
            current.GetComponent<SpineCharacter>().AnimationIdle(false);
        }
        else if (current.GetComponent<SpineAvatar>() != null)
        {
            current.GetComponent<SpineAvatar>().AnimationIdle(false);
        }
    }

    public void PlayHello()
    {
        if (current.GetComponent<SpineCharacter>() != null)
        {
            current.GetComponent<SpineCharacter>().AnimationHello(false);
        }
        else if (current.GetComponent<SpineAvatar>() != null)
        {
            current.GetComponent<SpineAvatar>().AnimationHello(false);
        }
    }

    public void PlayTalk()
    {
        if (current.GetComponent<SpineCharacter>() != null)
        {
            current.GetComponent<SpineCharacter>().AnimationTalk(false);
        }
        else if (current.GetComponent<SpineAvatar>() != null)
        {
            current.GetComponent<SpineAvatar>().AnimationTalk(false);
        }
    }


    public void PlayQC()
    {
        if (current.GetComponent<SpineCharacter>() != null)
        {
            current.GetComponent<SpineCharacter>().AnimationQuestCompleted(false);
        }
        else if (current.GetComponent<SpineAvatar>() != null)
        {
            current.GetComponent<SpineAvatar>().AnimationQuestCompleted(false);
        }
    }

    public void PlayDressUp()
    {
        if (current.GetComponent<SpineCharacter>() != null)
        {
            current.GetComponent<SpineCharacter>().AnimationDressUp(false);
        }
        else if (current.GetComponent<SpineAvatar>() != null)
        {
            current.GetComponent<SpineAvatar>().AnimationDressUp(false);
        }
    }
}
