using UnityEngine;
using TMPro;

public class HoverUIHandlerTutorial : MonoBehaviour
{
    /// <summary>
    /// Holds a reference to the shared Score object, so hovering later shows the current value
    /// rather than the value at Start.
    /// </summary>
    Score pillarScore;
    public ScoreType scoreType;
    public TMP_Text displayText;


    public GameObject textBackground;

    /// <summary>
    /// Pillar references are read in Start, so TutorialManager's static scores must already be
    /// assigned by then.
    /// </summary>
    void Start()
    {
        // Get the reference to the relevant score based on the scoreType
        switch (scoreType)
        {
            case ScoreType.Align:
                pillarScore = TutorialManager.scoreAlign;
                break;
            case ScoreType.Empower:
                pillarScore = TutorialManager.scoreEmpower;
                break;
            case ScoreType.Energizer:
                pillarScore = TutorialManager.scoreEnergizer;
                break;
            case ScoreType.Knowledge:
                pillarScore = TutorialManager.scoreKnowledge;
                break;
            case ScoreType.Growing:
                pillarScore = TutorialManager.scoreGrowing;
                break;
            default:
                // On an unmatched type pillarScore stays null, so OnMouseEnter would fail when it
                // reads the score.
                displayText.text = "Score Not Found";
                break;
        }

        // Start with the text hidden
        displayText.gameObject.SetActive(false);
        textBackground.SetActive(false);

    }

    public void OnMouseEnter()
    {
        // Show the score name and value when the mouse is over the gauge
        displayText.text = $"{pillarScore.scoreName}: {pillarScore.scoreValue}";
        // Text and background are toggled together so the label never appears without its backing.
        displayText.gameObject.SetActive(true);
        textBackground.SetActive(true);
    }

    public void OnMouseExit()
    {
        // Hide the text when the mouse leaves the gauge
        displayText.gameObject.SetActive(false);
        textBackground.SetActive(false);
    }
}
