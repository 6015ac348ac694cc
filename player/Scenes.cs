using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The scene table: the objects and game scripts each scene holds. The scenes themselves are not
/// shipped, so building one does what Unity's deserialisation does: the objects are made inactive,
/// each null serialized field of a game script is filled, then the objects are activated in table
/// order (Awake runs in that order, Start on the next frame).
/// </summary>
public static class Scenes
{
    /// <summary>One game script, on an object named after it unless another is given.</summary>
    public sealed class Entry
    {
        public Type Script;
        public string ObjectName;
        public Action<MonoBehaviour> Setup;
    }

    static Entry S<T>(Action<T> setup = null, string on = null) where T : MonoBehaviour =>
        new Entry { Script = typeof(T), ObjectName = on ?? typeof(T).Name, Setup = setup == null ? null : b => setup((T)b) };

    public static readonly Dictionary<string, Entry[]> Table = new Dictionary<string, Entry[]>
    {
        ["MainScene"] = new[] { S<MainScene>(m => m.modalNotificationCanvas.SetActive(false)), S<SettingsManager>() },
        ["Configuration"] = new[] { S<ConfigManager>(), S<SettingsManager>() },
        ["MainMenu"] = new[] { S<MainMenu>(m => Label(GameObject.Find("ButtonMenuCustomize"), "ButtonMenuCustomizeText")) },
        ["Login"] = new[] { S<LoginManager>() },
        ["Register"] = new[] { S<RegisterManager>() },
        ["StartGame"] = new[] { S<StartGameManager>(TwoAudioSources) },
        ["StartLevel"] = new[] { S<StartLevelManager>(TwoAudioSources) },
        ["MainGame"] = new[] { S<ResourceManager>(), S<GameManager>(m => { Tune(m); MainCamera(); }), S<CardController>(on: "cardGameObject"), S<ScoreDisplay>(), S<InterfaceManager>(), S<HoverUIHandler>() },
        ["PauseMenu"] = new[] { S<PauseManager>(_ => MainCamera()) },
        ["InformationGame"] = new[] { S<InfoScreenManager>() },
        ["RecordGame"] = new[] { S<RecordScreenManager>() },
        ["LevelRanking"] = new[] { S<ResourceManager>(), S<LevelRankingManager>() },
        ["EndLevel"] = new[] { S<EndLevelManager>(TwoAudioSources) },
        ["EndGame"] = new[] { S<EndGameManager>(TwoAudioSources) },
        ["EndGameRanking"] = new[] { S<ResourceManager>(), S<EndGameRankingManager>() },
        ["Tutorial"] = new[] { S<TutorialManager>(Tune), S<CardTutorialController>(on: "cardGameObject"), S<ScoreDisplayTutorial>(), S<InterfaceTutorialManager>(), S<HoverUIHandlerTutorial>() },
        ["LoadGame"] = new[] { S<LoadGameManager>() },
        ["Rankings"] = new[] { S<RankingsMenuManager>() },
        ["RankingTop10"] = new[] { S<RankingTop10Manager>(m => SixTexts(m.entryRowPrefab)) },
        ["PersonalRanking"] = new[] { S<PersonalRankingManagerUserOnly>(m => SixTexts(m.entryRowPrefab)) },
        ["CustomizeMain"] = new[] { S<CustomizedManager>() },
        ["CustomizeCardsMain"] = new[] { S<CustomizedCardsManager>() },
        ["CreateCustomizeCards"] = new[] { S<EventCardCreatorManager>() },
        ["ListCustomizeCards"] = new[] { S<ListCustomizeCardsManager>() },
        ["UpdateCustomizeCards"] = new[] { S<UpdateCustomizeCardsManager>() },
        ["RandomCardsMain"] = new[] { S<RandomCardsManager>() },
        ["CreateRandomCards"] = new[] { S<RandomCardCreatorManager>() },
        ["ListRandomCards"] = new[] { S<ListRandomCardsManager>(m => Popup(m.modalNotificationCanvas, m.acceptButton, m.closeButton)) },
        ["UpdateRandomCards"] = new[] { S<UpdateRandomCardsManager>() },
        ["DropdownSample"] = new[] { S<DropdownSample>(TwoDropdowns) },
        ["CustomizeLevelsMain"] = new[] { S<CustomizeLevelsManager>() },
        ["CreateCustomizeLevels"] = new[] { S<CreateCustomizeLevelsManager>() },
        ["ListCustomizeLevels"] = new[] { S<ListCustomizeLevelsManager>(m => Popup(m.modalNotificationCanvas, m.acceptButton, m.closeButton)) },
        ["UpdateCustomizeLevels"] = new[] { S<UpdateCustomizeLevelsManager>() },
        ["CustomizeGamesMain"] = new[] { S<CustomizeGamesManager>() },
        ["CreateCustomizeGames"] = new[] { S<CreateCustomizeGamesManager>() },
        ["ListCustomizeGames"] = new[] { S<ListCustomizeGamesManager>() },
        ["UpdateCustomizeGames"] = new[] { S<UpdateCustomizeGamesManager>() },
    };

    /// <summary>DropdownSample's dropdowns hold three options; the one with a placeholder starts with none chosen.</summary>
    static void TwoDropdowns(DropdownSample sample)
    {
        foreach (string name in new[] { "dropdownWithoutPlaceholder", "dropdownWithPlaceholder" })
        {
            TMPro.TMP_Dropdown dropdown = sample.transform.Find(name).GetComponent<TMPro.TMP_Dropdown>();
            dropdown.AddOptions(new List<string> { "A", "B", "C" });
            if (name == "dropdownWithPlaceholder")
            {
                dropdown.placeholder = Child(dropdown.transform, "Placeholder").AddComponent<TMPro.TextMeshProUGUI>();
                dropdown.value = -1;
            }
        }
    }

    /// <summary>A ranking row prefab: position, user, play, score, time and date texts.</summary>
    static void SixTexts(GameObject row)
    {
        foreach (string column in new[] { "Position", "User", "Play", "Score", "Time", "Date" })
        {
            Label(row, column + "Text");
        }
    }

    /// <summary>The popup's accept and close buttons sit on its canvas, each with its label.</summary>
    static void Popup(GameObject canvas, GameObject acceptButton, GameObject closeButton)
    {
        acceptButton.transform.SetParent(canvas.transform, false);
        closeButton.transform.SetParent(canvas.transform, false);
        Label(acceptButton, "ButtonAcceptText");
        Label(closeButton, "ButtonCloseText");
    }

    /// <summary>A text child of the object: a button's label, a ranking row's column.</summary>
    static void Label(GameObject parent, string name) => Child(parent.transform, name).AddComponent<TMPro.TextMeshProUGUI>();

    /// <summary>The scene's camera, which carries its audio listener.</summary>
    static void MainCamera() => new GameObject("Main Camera").AddComponent<AudioListener>();

    /// <summary>The story screens take their typing and button sounds from GetComponents&lt;AudioSource&gt;().</summary>
    static void TwoAudioSources(MonoBehaviour screen)
    {
        screen.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "typing" };
        screen.gameObject.AddComponent<AudioSource>().clip = new AudioClip { name = "button" };
    }

    /// <summary>The card's tuning values, as set on GameManager and TutorialManager in the scenes.</summary>
    static void Tune(MonoBehaviour manager)
    {
        (string, object)[] values =
        {
            ("fMovingSpeed", 0.5f), ("fSideTrigger", 1.5f), ("fSideMargin", 0.5f), ("divideValue", 1f),
            ("backgroundDivideValue", 1f), ("fRotationCoefficient", -5f), ("textColor", Color.white), ("actionBackgroundColor", new Color(0f, 0f, 0f))
        };
        foreach ((string field, object value) in values)
        {
            manager.GetType().GetField(field).SetValue(manager, value);
        }
    }

    /// <summary>Every scene also holds these; later copies remove themselves, as the scripts do.</summary>
    static readonly Entry[] everyScene = { S<LocalizationManager>(), S<AudioManager>() };

    public static void Build(string scene)
    {
        if (!Table.TryGetValue(scene, out Entry[] entries))
        {
            Debug.LogError("No scene named " + scene);
            return;
        }
        List<Entry> all = everyScene.Concat(entries).ToList();
        List<GameObject> roots = new List<GameObject>();
        List<MonoBehaviour> scripts = new List<MonoBehaviour>();
        foreach (Entry entry in all)
        {
            GameObject root = roots.FirstOrDefault(r => r.name == entry.ObjectName);
            if (root == null)
            {
                root = new GameObject(entry.ObjectName);
                root.SetActive(false);
                roots.Add(root);
            }
            scripts.Add((MonoBehaviour)root.AddComponent(entry.Script));
        }
        foreach (MonoBehaviour script in scripts)
        {
            Fill(script, roots, scripts);
        }
        for (int i = 0; i < all.Count; i++)
        {
            all[i].Setup?.Invoke(scripts[i]);
        }
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    /// <summary>
    /// A GameObject field gets the scene's object of that name or a new child named as the field (a
    /// prefab is kept outside the scene); an engine or UI component field gets a new child with that
    /// component; a game-script field gets the scene's script of that type; an AudioClip a blank clip.
    /// </summary>
    static void Fill(MonoBehaviour script, List<GameObject> roots, List<MonoBehaviour> scripts)
    {
        foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (!(field.IsPublic || field.IsDefined(typeof(SerializeField))) || field.GetValue(script) != null)
            {
                continue;
            }
            Type type = field.FieldType;
            object value =
                type == typeof(GameObject) ? roots.FirstOrDefault(r => r.name == field.Name) ?? (field.Name.EndsWith("Prefab") ? Host.Asset(field.Name) : Child(script, field.Name))
                : type == typeof(AudioClip) ? new AudioClip { name = field.Name }
                : typeof(MonoBehaviour).IsAssignableFrom(type) ? scripts.FirstOrDefault(type.IsInstanceOfType)
                : typeof(Transform).IsAssignableFrom(type) ? Child(script, field.Name).transform
                : typeof(Component).IsAssignableFrom(type) ? Child(script, field.Name).AddComponent(type)
                : null;
            if (value is AudioSource source)
            {
                source.clip = new AudioClip { name = field.Name };
            }
            if (value != null)
            {
                field.SetValue(script, value);
            }
        }
    }

    static GameObject Child(Component parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform, false);
        return child;
    }
}
