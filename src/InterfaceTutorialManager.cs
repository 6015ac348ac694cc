/*
 * Each frame, the pillar gauge images are redrawn from TutorialManager's static scores, and
 * markers are shown for the pillars the current card would change. Each gauge's fill is its score
 * divided by maxValue. A direction of "right" or "left" enlarges the markers of pillars whose card
 * value for that side is nonzero, and "none" collapses all five markers. Any other direction
 * string leaves the marker scales as they were.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterfaceTutorialManager : MonoBehaviour
{
    // Fields that contain the UIs of pillar scores.
    public Image scoreAlign;
    public Image scoreEmpower;
    public Image scoreEnergizer;
    public Image scoreKnowledge;
    public Image scoreGrowing;

    // Fields that contain the UIs of pillar score impacts.
    public Image scoreAlignImpact;
    public Image scoreEmpowerImpact;
    public Image scoreEnergizerImpact;
    public Image scoreKnowledgeImpact;
    public Image scoreGrowingImpact;

    /// <summary>
    /// Polls the shared state every frame instead of waiting for events, so a score change shows on
    /// the next frame.
    /// </summary>
    private void Update()
    {
          // Update pillar score UIs' fill amounts according to actual scores and the maximum value.
        scoreAlign.fillAmount = (float)TutorialManager.scoreAlign.scoreValue / TutorialManager.maxValue;
        // The float cast avoids integer division: a score of 50 with a maxValue of 100 gives a
        // fill of 0.5 rather than 0.
        scoreEmpower.fillAmount = (float)TutorialManager.scoreEmpower.scoreValue / TutorialManager.maxValue;
        scoreEnergizer.fillAmount = (float)TutorialManager.scoreEnergizer.scoreValue / TutorialManager.maxValue;
        scoreKnowledge.fillAmount = (float)TutorialManager.scoreKnowledge.scoreValue / TutorialManager.maxValue;
        scoreGrowing.fillAmount = (float)TutorialManager.scoreGrowing.scoreValue / TutorialManager.maxValue;

        // Show the impact markers of the pillars the current card affects in the swipe direction.
        if (TutorialManager.direction == "right")
        {
            // currentCard is read only in the "right" and "left" branches, so it must be set
            // whenever direction holds one of those values.
            if (TutorialManager.currentCard.sAlignRight != 0)
            {
                // Markers are only ever enlarged here and never shrunk, so a marker stays at scale
                // 2 until direction becomes "none".
                scoreAlignImpact.transform.localScale = new Vector3(2, 2, 1);

            }
            if (TutorialManager.currentCard.sEmpowerRight != 0)
            {
                scoreEmpowerImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sEnergizerRight != 0)
            {
                scoreEnergizerImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sKnowledgeRight != 0)
            {
                scoreKnowledgeImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sGrowingRight != 0)
            {
                scoreGrowingImpact.transform.localScale = new Vector3(2, 2, 1);
            }
        }
        else if (TutorialManager.direction == "left")
        {
            if (TutorialManager.currentCard.sAlignLeft != 0)
            {
                scoreAlignImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sEmpowerLeft != 0)
            {
                scoreEmpowerImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sEnergizerLeft != 0)
            {
                scoreEnergizerImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sKnowledgeLeft != 0)
            {
                scoreKnowledgeImpact.transform.localScale = new Vector3(2, 2, 1);
            }
            if (TutorialManager.currentCard.sGrowingLeft != 0)
            {
                scoreGrowingImpact.transform.localScale = new Vector3(2, 2, 1);
            }
        }
        else if (TutorialManager.direction == "none")
        {
            // A zero scale on every axis hides each marker while keeping its GameObject active.
            scoreAlignImpact.transform.localScale = new Vector3(0, 0, 0);
            scoreEmpowerImpact.transform.localScale = new Vector3(0, 0, 0);
            scoreEnergizerImpact.transform.localScale = new Vector3(0, 0, 0);
            scoreKnowledgeImpact.transform.localScale = new Vector3(0, 0, 0);
            scoreGrowingImpact.transform.localScale = new Vector3(0, 0, 0);
        }
        
        
    }
        
    
    
}
