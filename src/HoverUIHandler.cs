/*
 * Shows one pillar's name and value while the pointer is over this object. Start picks the
 * matching static Score from GameManager by scoreType and hides the text and its background.
 * Entering shows them with current values, and leaving hides them again.
 */
using UnityEngine;
using TMPro;

public class HoverUIHandler : MonoBehaviour
{
    private Score pillarScore;

    public ScoreType scoreType;
    public TMP_Text displayText;
    public GameObject textBackground;

    void Start()
    {
        switch(scoreType)
        {
            case ScoreType.Align:
                pillarScore = GameManager.scoreAlign;
                break;
            case ScoreType.Empower:
                pillarScore = GameManager.scoreEmpower;
                break;
            case ScoreType.Energizer:
                pillarScore = GameManager.scoreEnergizer;
                break;
            case ScoreType.Knowledge:
                pillarScore = GameManager.scoreKnowledge;
                break;
            case ScoreType.Growing:
                pillarScore = GameManager.scoreGrowing;
                break;
            default:
                displayText.text = "Score Not Found";
                break;
        }

        displayText.gameObject.SetActive(false);
        textBackground.SetActive(false);
    }

    public void OnMouseEnter()
    {
        // The text is rebuilt on every enter, so language or value changes made since Start
        // appear.
        displayText.text = $"{pillarScore.scoreName}: {pillarScore.scoreValue}";
        displayText.gameObject.SetActive(true);
        textBackground.SetActive(true);
    }

    public void OnMouseExit()
    {
        displayText.gameObject.SetActive(false);
        textBackground.SetActive(false);
    }
}
