using UnityEngine;

[CreateAssetMenu(fileName = "CardTutorial", menuName = "CardTutorial/New CardTutorial")]
public class CardTutorial : ScriptableObject
{
    /// <summary>
    /// A card asset; its per-direction values are deltas added to the shared pillar scores in
    /// TutorialManager when the card is swiped.
    /// </summary>
    public int cardID;
    public string cardName;
    public string characterName;
    public Sprite sprite;
    public string cardText;
    public string cardTextES;
    public string cardTextEN;
    public string leftQuote;
    public string leftQuoteES;
    public string leftQuoteEN;
    public string rightQuote;
    public string rightQuoteES;
    public string rightQuoteEN;

// Variables to store values that can change the pillar score based on the swipe direction.
    public int sAlignLeft;
    /// <summary>
    /// Zero means the pillar is untouched by a left swipe, and InterfaceTutorialManager then shows
    /// no impact marker for it.
    /// </summary>
    public int sEmpowerLeft;
    public int sEnergizerLeft;
    public int sKnowledgeLeft;
    public int sGrowingLeft;
    /// <summary>
    /// Right-swipe deltas; a nonzero value here makes the matching impact marker appear while the
    /// player leans right.
    /// </summary>
    public int sAlignRight;
    public int sEmpowerRight;
    public int sEnergizerRight;
    public int sKnowledgeRight;
    public int sGrowingRight;

    // Method that adds the left swipe values to the pillar scores of the Tutorial Manager.
public void Left()
{
    // Update scores upon left swipe.
    TutorialManager.scoreAlign.scoreValue += sAlignLeft;
    // All five deltas are added before any clamp, so each pillar is clamped independently; e.g. 95
    // + 10 with max 100 ends at 100, not 105.
    TutorialManager.scoreEmpower.scoreValue += sEmpowerLeft;
    TutorialManager.scoreEnergizer.scoreValue += sEnergizerLeft;
    TutorialManager.scoreKnowledge.scoreValue += sKnowledgeLeft;
    TutorialManager.scoreGrowing.scoreValue += sGrowingLeft;
    
    // Clamp the scores to ensure they stay within the min-max range.
    TutorialManager.scoreAlign.scoreValue = Mathf.Clamp(TutorialManager.scoreAlign.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    // Clamping after every swipe keeps each score within TutorialManager.minValue..maxValue, which
    // the gauge fill and total average rely on.
    TutorialManager.scoreEmpower.scoreValue = Mathf.Clamp(TutorialManager.scoreEmpower.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreEnergizer.scoreValue = Mathf.Clamp(TutorialManager.scoreEnergizer.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreKnowledge.scoreValue = Mathf.Clamp(TutorialManager.scoreKnowledge.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreGrowing.scoreValue = Mathf.Clamp(TutorialManager.scoreGrowing.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);

    // Refresh the total score display.
    ScoreDisplayTutorial.UpdateTotalScore();
}

// Method that adds the right swipe values to the pillar scores of the Tutorial Manager.
public void Right()
{
    // Update scores upon right swipe.
    TutorialManager.scoreAlign.scoreValue += sAlignRight;
    // Same order as Left: add all deltas, then clamp, then refresh the display.
    TutorialManager.scoreEmpower.scoreValue += sEmpowerRight;
    TutorialManager.scoreEnergizer.scoreValue += sEnergizerRight;
    TutorialManager.scoreKnowledge.scoreValue += sKnowledgeRight;
    TutorialManager.scoreGrowing.scoreValue += sGrowingRight;

    // Clamp the scores to ensure they stay within the min-max range.
    TutorialManager.scoreAlign.scoreValue = Mathf.Clamp(TutorialManager.scoreAlign.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreEmpower.scoreValue = Mathf.Clamp(TutorialManager.scoreEmpower.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreEnergizer.scoreValue = Mathf.Clamp(TutorialManager.scoreEnergizer.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreKnowledge.scoreValue = Mathf.Clamp(TutorialManager.scoreKnowledge.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);
    TutorialManager.scoreGrowing.scoreValue = Mathf.Clamp(TutorialManager.scoreGrowing.scoreValue, TutorialManager.minValue, TutorialManager.maxValue);

    // Refresh the total score display.
    ScoreDisplayTutorial.UpdateTotalScore();
}

}
