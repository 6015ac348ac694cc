/*
 * Shows the results screen for the play's current level. Start loads the play, its current level,
 * that level's scores and play time through ResourceManager, wraps the scores in five static Score
 * objects, then calls languageConfig, which sets every localized label and redraws through
 * LoadRankingData. A language change reruns languageConfig. The buttons go through
 * PlayClickAndExecute, which waits for the click sound before repeating the level or continuing.
 * Passing means an averaged total of at least 50; the same test drives the text colour, the
 * Continue button's interactable state and Continue itself.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Collections;

public class LevelRankingManager : MonoBehaviour
{
    public TMP_Text levelNameText;
    public TMP_Text rankText;
    public TMP_Text totalScoreText;
    public TMP_Text levelTimeText;
    public TMP_Text scoreAlignText, scoreEmpowerText, scoreEnergizerText, scoreKnowledgeText, scoreGrowingText;

    private int playId;
    private Level currentLevel;
    private Play currentPlay;
    private ResourceManager resourceManager;
    private Level nextLevel;
    private System.TimeSpan levelTime;

    private Dictionary<string, int> scores;
    public static Score scoreAlign, scoreEmpower, scoreEnergizer, scoreKnowledge, scoreGrowing;

    private string levelNameLabel, rankLabel, totalScoreLabel, levelTimeLabel;
    private string rankExcelent, rankGood, rankFail;

    public Button continueButton;

    public AudioSource audioSource;
    public AudioClip levelCompleteSound;
    public AudioClip buttonClickSound;

    public TMP_Text levelRankingInfoText;

    void Start()
    {
        audioSource.PlayOneShot(levelCompleteSound);

        string actualLanguage = LocalizationManager.Instance.CurrentLanguage;
        LocalizationManager.Instance.LoadLanguage(actualLanguage);
        LocalizationManager.Instance.OnLanguageChanged += languageConfig;

        resourceManager = Object.FindObjectOfType<ResourceManager>();
        // Falls back to play id 1 when no current play id has been saved.
        playId = PlayerPrefs.GetInt("CurrentPlayId", 1);
        currentPlay = resourceManager.LoadCurrentPlay(playId);
        // The level is looked up from the play just loaded, so currentPlay must be set before this
        // line.
        currentLevel = resourceManager.getLevel(currentPlay.IdCurrentLevel);

        scores = resourceManager.LoadCurrentScores(playId, currentLevel.Id);
        levelTime = resourceManager.GetCurrentLevelPlayTime(playId, currentLevel.Id);

        // languageConfig writes scoreName on the Score objects that InitializeScores creates, so
        // InitializeScores has to run first.
        InitializeScores();
        languageConfig();
    }

    /// <summary>
    /// Runs from Start and on every OnLanguageChanged event; it rebuilds all localized strings
    /// before LoadRankingData redraws the texts that use them.
    /// </summary>
    public void languageConfig()
    {
        GameObject.Find("GameScreenSubTitle").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("ranking-level-title");
        GameObject.Find("ResumenText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("breakdown-scores");
        GameObject.Find("ButtonRepeatLevelText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("repeat-level-game");
        GameObject.Find("ButtonContinueText").GetComponent<TMP_Text>().text = LocalizationManager.Instance.GetLocalizedText("continue");

        scoreAlign.scoreName = LocalizationManager.Instance.GetLocalizedText("management-align");
        scoreEmpower.scoreName = LocalizationManager.Instance.GetLocalizedText("management-empower");
        scoreEnergizer.scoreName = LocalizationManager.Instance.GetLocalizedText("management-energize");
        scoreKnowledge.scoreName = LocalizationManager.Instance.GetLocalizedText("management-develop");
        scoreGrowing.scoreName = LocalizationManager.Instance.GetLocalizedText("management-growth");

        levelNameLabel = LocalizationManager.Instance.GetLocalizedText("level");
        rankLabel = LocalizationManager.Instance.GetLocalizedText("rank");
        totalScoreLabel = LocalizationManager.Instance.GetLocalizedText("total-score");
        levelTimeLabel = LocalizationManager.Instance.GetLocalizedText("play-time");

        rankExcelent = LocalizationManager.Instance.GetLocalizedText("rank-excelent");
        rankGood = LocalizationManager.Instance.GetLocalizedText("rank-good");
        rankFail = LocalizationManager.Instance.GetLocalizedText("rank-fail");

        LoadRankingData();
    }

    void OnDestroy()
    {
        // Checks the singleton before unsubscribing, because it may already be gone when this
        // object is destroyed.
        if (LocalizationManager.Instance != null)
        {
            LocalizationManager.Instance.OnLanguageChanged -= languageConfig;
        }
    }

    /// <summary>
    /// Each key must be present in the dictionary; a missing key makes the indexer throw
    /// KeyNotFoundException. Names stay empty until languageConfig fills them.
    /// </summary>
    private void InitializeScores()
    {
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
        levelNameText.text = levelNameLabel + ": " + currentLevel.Name;
        rankText.text = rankLabel + ": " + getRank();
        totalScoreText.text = totalScoreLabel + ": " + getTotalScore().ToString();
        // Only the Hours, Minutes and Seconds parts are shown, each padded to two digits; 1 h 2
        // min 3 s appears as "01:02:03", and any Days part is not shown.
        levelTimeText.text = levelTimeLabel + ": " +
                             string.Format("{0:D2}:{1:D2}:{2:D2}", levelTime.Hours, levelTime.Minutes, levelTime.Seconds);
        scoreAlignText.text = scoreAlign.scoreName + ": " + scoreAlign.scoreValue.ToString();
        scoreEmpowerText.text = scoreEmpower.scoreName + ": " + scoreEmpower.scoreValue.ToString();
        scoreEnergizerText.text = scoreEnergizer.scoreName + ": " + scoreEnergizer.scoreValue.ToString();
        scoreKnowledgeText.text = scoreKnowledge.scoreName + ": " + scoreKnowledge.scoreValue.ToString();
        scoreGrowingText.text = scoreGrowing.scoreName + ": " + scoreGrowing.scoreValue.ToString();

        // Uses the same threshold of 50 as Continue and the button state set in getTotalScore.
        if (getTotalScore() >= 50)
        {
            levelRankingInfoText.text = LocalizationManager.Instance.GetLocalizedText("congrats-next-level");
            levelRankingInfoText.color = Color.green; // Verde si pasa
        }
        else
        {
            levelRankingInfoText.text = LocalizationManager.Instance.GetLocalizedText("bad-next-level");
            levelRankingInfoText.color = Color.red; // Rojo si no pasa
        }
    }

    public void OnButtonClick(string action)
    {
        StartCoroutine(PlayClickAndExecute(action));
    }

    /// <summary>
    /// Plays the click sound and waits its full length before acting; any action string other than
    /// "Repeat" or "Continue" ends after the sound and does nothing else.
    /// </summary>
    private IEnumerator PlayClickAndExecute(string action)
    {
        audioSource.PlayOneShot(buttonClickSound);
        yield return new WaitForSeconds(buttonClickSound.length);

        switch (action)
        {
            case "Repeat":
                RepeatLevel();
                break;
            case "Continue":
                Continue();
                break;
        }
    }
    public void RepeatLevel()
    {
        // Resets the stored progress for this level before MainGame loads, so the level starts
        // again from that reset state.
        resourceManager.ResetCurrentLevelProgress(playId, currentLevel.Id);
        SceneManager.LoadScene("MainGame");
    }

    public void Continue()
    {
        // Repeats the pass check from the button state, so nothing happens below 50 even if
        // Continue is called directly.
        if (getTotalScore() < 50)
        {
            return;
        }
        else
        {
            SceneManager.LoadScene("EndLevel");
        }
    }
    /// <summary>
    /// Integer division truncates the average: scores 60, 55, 50, 45, 40 sum to 250 and give 50, a
    /// pass, while 60, 55, 50, 45, 39 sum to 249 and give 49. Every call also sets
    /// continueButton.interactable, so LoadRankingData, getRank and Continue all refresh the
    /// button.
    /// </summary>
    public int getTotalScore()
    {
        int totalPoints = (scoreAlign.scoreValue + scoreEmpower.scoreValue +
                           scoreEnergizer.scoreValue + scoreKnowledge.scoreValue +
                           scoreGrowing.scoreValue) / 5;

        continueButton.interactable = totalPoints >= 50;
        return totalPoints;
    }

    /// <summary>
    /// Totals of 70 or more rank excellent, 50 to 69 rank good, and anything lower ranks fail; the
    /// call to getTotalScore also updates the button.
    /// </summary>
    public string getRank()
    {
        int totalPoints = getTotalScore();
        if (totalPoints >= 70)
            return rankExcelent;
        else if (totalPoints >= 50)
            return rankGood;
        return rankFail;
    }
}
