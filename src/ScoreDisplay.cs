/*
 * Every frame recomputes and shows the total score, the average of GameManager's five static
 * scores, along with the elapsed play time. Only the first ScoreDisplay to start is kept; later
 * ones destroy their GameObject.
 */
using TMPro;
using UnityEngine;

public class ScoreDisplay : MonoBehaviour
{
    public TMP_Text totalScoreText;

    public static int totalScore;
    
    private static ScoreDisplay instance;

    void Start()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

        public static void UpdateTotalScore()
    {
        ScoreDisplay display = FindObjectOfType<ScoreDisplay>();
        if (display != null)
        {
            display.UpdateScoreText();
        }
        else
        {
            UnityEngine.Debug.LogError("ScoreDisplay instance not found in the scene!");
        }
    }

    public void UpdateScoreText()
    {
        // Integer division truncates before the clamp: 80, 70, 60, 50 and 41 sum to 301, giving
        // 60. That shows yellow (50 to 79); 80 and up is green, below 50 red.
        totalScore = Mathf.Clamp((GameManager.scoreAlign.scoreValue + GameManager.scoreEmpower.scoreValue + GameManager.scoreEnergizer.scoreValue + GameManager.scoreKnowledge.scoreValue + GameManager.scoreGrowing.scoreValue) / 5, GameManager.minValue, GameManager.maxValue);

        // Needs a live GameManager.Instance.
        System.TimeSpan GameTime = GameManager.Instance.GetElapsedTime();
        string timeText = string.Format("{0:D2}:{1:D2}:{2:D2}", GameTime.Hours, GameTime.Minutes, GameTime.Seconds);

        string scoreColor = totalScore >= 80 ? "#00FF00" : (totalScore >= 50 ? "#FFFF00" : "#FF0000");

        totalScoreText.text = $"Total: <color={scoreColor}>{totalScore}</color>\n {timeText}";
    }

    void Update()
    {
         UpdateScoreText();
    }
}
