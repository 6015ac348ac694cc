using TMPro;  // Namespace for TextMeshPro
using UnityEngine;

/// <summary>
/// Shows the average of the five pillars, colour-coded, with the elapsed tutorial time.
/// </summary>
public class ScoreDisplayTutorial : MonoBehaviour
{
    public TMP_Text totalScoreText;  // Reference to the TextMeshPro text component

    public static int totalScore;
    private static ScoreDisplayTutorial instance;

    /// <summary>
    /// Only the first instance in Start is kept; later duplicates destroy their whole GameObject.
    /// </summary>
    private void Start()
    {
        // Check if the instance already exists
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            // Destroy the duplicate
            Destroy(gameObject);
        }
    }

    public static void UpdateTotalScore()
    {
        // Call the UpdateScoreText() method from the instance
        ScoreDisplayTutorial scoreDisplay = FindObjectOfType<ScoreDisplayTutorial>();
        if (scoreDisplay != null)
        {
            scoreDisplay.UpdateScoreText();
        }
        else
        {
            Debug.LogError("ScoreDisplay instance not found in the scene!");
        }
    }

    public void UpdateScoreText() 
    {
        // Calculate the total score using the pillar's scores.
        totalScore = Mathf.Clamp((TutorialManager.scoreAlign.scoreValue + TutorialManager.scoreEmpower.scoreValue + TutorialManager.scoreEnergizer.scoreValue + TutorialManager.scoreKnowledge.scoreValue + TutorialManager.scoreGrowing.scoreValue)/5, TutorialManager.minValue, TutorialManager.maxValue);

        // Get the elapsed time and format it as HH:MM:SS.
        System.TimeSpan timer = TutorialManager.Instance.GetElapsedTime();
        // Hours wraps at 24 since TimeSpan.Hours excludes whole days.
        string formattedTime = string.Format("{0:D2}:{1:D2}:{2:D2}", timer.Hours, timer.Minutes, timer.Seconds);

        // Define the colors based on the total score
        string scoreColor;
        // Thresholds are inclusive: 80 and up is green, 50 to 79 yellow, below 50 red.
        if (totalScore >= 80)
        {
            scoreColor = "#00FF00"; // Green for high score
        }
        else if (totalScore >= 50)
        {
            scoreColor = "#FFFF00"; // Yellow for medium score
        }
        else
        {
            scoreColor = "#FF0000"; // Red for low score
        }

        // Set the text with the rich text formatting for the score number while keeping the timer white.
        totalScoreText.text = $"Total: <color={scoreColor}>{totalScore}</color>\n {formattedTime}";
    }

    // Update is called once per frame
    void Update()
    {
        // Redrawn every frame so the timer keeps moving even when no swipe calls UpdateTotalScore.
        UpdateScoreText();
    }
}
