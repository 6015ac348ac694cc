/*
 * Shows the end-of-game score breakdown and records the result in the ranking. Start plays a load
 * sound, then uses a ResourceManager to fetch the current play (id from PlayerPrefs, default 1),
 * the five scores of its current level, and the total time: stored play time plus the last level
 * time kept as text in PlayerPrefs. InitializeScores wraps each score in a Score held in a static
 * field. languageConfig fills in localized labels and score names, then redraws the panel through
 * LoadRankingData. Last, Start checks whether the averaged total reaches the top ten and saves it.
 * The order matters: the Score objects must exist before languageConfig writes names into them.
 */
using System.Data;
using TMPro;
using UnityEngine;
using Mono.Data.Sqlite;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Collections;

public class EndGameRankingManager : MonoBehaviour
{
    public TMP_Text clasificationTop10InfoText;   // Clasifiación top 10
    public TMP_Text rankText;           // Rank
    public TMP_Text totalScoreText;     // Total Score
    public TMP_Text levelTimeText;      // Level Time
    public TMP_Text scoreAlignText;     // Alignment
    public TMP_Text scoreEmpowerText;   // Empower
    public TMP_Text scoreEnergizerText; // Energizer
    public TMP_Text scoreKnowledgeText; // Knowledge
    public TMP_Text scoreGrowingText;   // Growing

    private int playId;
    private Level currentLevel;
    private Play currentPlay;
    private ResourceManager resourceManager;
    private Level nextLevel;
    private System.TimeSpan levelTime;
    /// <summary>
    /// Keyed "Align", "Empower", "Energize", "Knowledge" and "Growing", as InitializeScores reads
    /// them; a missing key throws KeyNotFoundException there.
    /// </summary>
    private Dictionary<string, int> scores;
    /// <summary>
    /// Static, so other code can reach these by class name; every Start replaces them with fresh
    /// instances.
    /// </summary>
    public static Score scoreAlign;
    public static Score scoreEmpower;
    public static Score scoreEnergizer;
    public static Score scoreKnowledge;
    public static Score scoreGrowing;
    private string clasificationTop10InfoLabel;
    private string rankLabel;
    private string totalScoreLabel;
    private string levelTimeLabel;
    private string rankExcelent;
    private string rankGood;
    private string rankFail;
    private string clasificationTop10InfoOKLabel;
    private string clasificationTop10InfoKOLabel;


    [SerializeField]
    private AudioSource audioSource;
    public AudioClip screenLoadSound;
    public AudioClip buttonClickSound;

    void Start()
    {
        // Obtener el componente AudioSource
        audioSource = GetComponent<AudioSource>();

        // Reproducir el sonido al cargar la escena
        if (audioSource != null && screenLoadSound != null)
        {
            audioSource.PlayOneShot(screenLoadSound);
        }

        string currentLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(currentLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        resourceManager = FindObjectOfType<ResourceManager>();

        // Falls back to play 1 when no CurrentPlayId is stored.
        playId = PlayerPrefs.GetInt("CurrentPlayId", 1);
        currentPlay = resourceManager.LoadCurrentPlay(playId);
        currentLevel = resourceManager.getLevel(currentPlay.IdCurrentLevel);
        scores = resourceManager.LoadCurrentScores(playId, currentPlay.IdCurrentLevel);
        // Total time is the stored play time plus the last level's "hh:mm:ss" text; stored
        // 00:40:00 plus "00:05:30" gives 00:45:30, and the default "00:00:00" adds nothing.
        levelTime = resourceManager.GetCurrentPlayTime(playId) + System.TimeSpan.Parse(PlayerPrefs.GetString("LastLevelTime", "00:00:00"));


        // Must come before languageConfig, which writes names into these Score objects and then
        // redraws using them.
        InitializeScores();
        languageConfig();

        // Runs before SaveScoreToRanking below, so this result has not been saved yet when it is
        // checked.
        if (resourceManager.IsScoreInTop10(getTotalScore()))
        {
            clasificationTop10InfoText.text = clasificationTop10InfoOKLabel;
        }
        else
        {
            clasificationTop10InfoText.text = clasificationTop10InfoKOLabel;
        }

        // "hh" is the TimeSpan Hours part, 0 to 23, with colons escaped; whole days are not part
        // of the saved string.
        resourceManager.SaveScoreToRanking(playId, levelTime.ToString(@"hh\:mm\:ss"), getTotalScore());

    }

    /// <summary>
    /// Runs from Start and on every language change; rereads all labels and score names, then
    /// redraws the panel with them.
    /// </summary>
    public void languageConfig()
    {
        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("end-game");
        GameObject.Find("ResumenText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("breakdown-scores");
        GameObject.Find("ButtonQuitText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("main-menu");
        GameObject.Find("ButtonRankingUserText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("ranking-user-title");
        GameObject.Find("ButtonRanking10Text").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("ranking-title");
        

        clasificationTop10InfoOKLabel = LocalizationManager.Instance.GetLocalizedText("clasification-top-10-info");
        clasificationTop10InfoKOLabel = LocalizationManager.Instance.GetLocalizedText("clasification-top-10-info-ko"); 
        scoreAlign.scoreName = LocalizationManager.Instance.GetLocalizedText("management-align");
        scoreEmpower.scoreName = LocalizationManager.Instance.GetLocalizedText("management-empower");
        scoreEnergizer.scoreName = LocalizationManager.Instance.GetLocalizedText("management-energize");
        scoreKnowledge.scoreName = LocalizationManager.Instance.GetLocalizedText("management-develop");
        scoreGrowing.scoreName = LocalizationManager.Instance.GetLocalizedText("management-growth");
        rankLabel = LocalizationManager.Instance.GetLocalizedText("rank"); 
        totalScoreLabel = LocalizationManager.Instance.GetLocalizedText("total-score"); 
        levelTimeLabel = LocalizationManager.Instance.GetLocalizedText("play-time"); 
        rankExcelent = LocalizationManager.Instance.GetLocalizedText("rank-excelent"); 
        rankGood = LocalizationManager.Instance.GetLocalizedText("rank-good"); 
        rankFail = LocalizationManager.Instance.GetLocalizedText("rank-fail"); 
        
        LoadRankingData();
    }

    private void OnDestroy()
    {
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    /// <summary>
    /// Each Score starts with an empty name; languageConfig fills the names in afterwards.
    /// </summary>
    private void InitializeScores(){
        scoreAlign = ScriptableObject.CreateInstance<Score>();
        scoreAlign.scoreName = "";
        scoreAlign.scoreValue = scores["Align"];
        scoreEmpower = ScriptableObject.CreateInstance<Score>();
        scoreEmpower.scoreName = "";
        scoreEmpower.scoreValue = scores["Empower"];
        scoreEnergizer = ScriptableObject.CreateInstance<Score>();
        scoreEnergizer.scoreName = "";
        scoreEnergizer.scoreValue = scores["Energize"];
        scoreKnowledge = ScriptableObject.CreateInstance<Score>();
        scoreKnowledge.scoreName = "";
        scoreKnowledge.scoreValue = scores["Knowledge"];
        scoreGrowing = ScriptableObject.CreateInstance<Score>();
        scoreGrowing.scoreName = "";
        scoreGrowing.scoreValue = scores["Growing"];

    }

    private void LoadRankingData()
    {
        rankText.text = rankLabel + ": " + getRank();
        totalScoreText.text = totalScoreLabel + ": " + getTotalScore().ToString();
        // Each part is padded to two digits, so 1 h 5 min 9 s shows as "01:05:09".
        levelTimeText.text = levelTimeLabel + ": " + string.Format("{0:D2}:{1:D2}:{2:D2}", levelTime.Hours, levelTime.Minutes, levelTime.Seconds);
        scoreAlignText.text = scoreAlign.scoreName + ": " + scoreAlign.scoreValue.ToString();
        scoreEmpowerText.text = scoreEmpower.scoreName + ": " + scoreEmpower.scoreValue.ToString();
        scoreEnergizerText.text = scoreEnergizer.scoreName + ": " + scoreEnergizer.scoreValue.ToString();
        scoreKnowledgeText.text = scoreKnowledge.scoreName + ": " + scoreKnowledge.scoreValue.ToString();
        scoreGrowingText.text = scoreGrowing.scoreName + ": " + scoreGrowing.scoreValue.ToString();
    }

    public void OnButtonClick(string sceneName)
    {
        StartCoroutine(PlayClickSoundAndLoad(sceneName));
    }

    private IEnumerator PlayClickSoundAndLoad(string sceneName)
    {
        if (audioSource != null && buttonClickSound != null)
        {
            audioSource.PlayOneShot(buttonClickSound);
            // Waits the clip length so the scene change does not cut the click sound off.
            yield return new WaitForSeconds(buttonClickSound.length);
        }

        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Integer mean of the five scores, with the fraction dropped: 70+65+80+50+61 = 326, and 326/5
    /// = 65.
    /// </summary>
    public int getTotalScore()
    {
        return (scoreAlign.scoreValue + scoreEmpower.scoreValue + scoreEnergizer.scoreValue + scoreKnowledge.scoreValue + scoreGrowing.scoreValue) / 5;
    }

    /// <summary>
    /// 70 and above is excellent, 50 to 69 is good, and below 50 is fail; a total of 65 returns the
    /// good label.
    /// </summary>
    public string getRank()
    {
        int totalScore = getTotalScore();
        if (totalScore >= 70)
        {
            return rankExcelent;
        }
        else if (totalScore >= 50)
        {
            return rankGood;
        }
        else
        {
            return rankFail;
        }

    }
}
