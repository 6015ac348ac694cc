/*
 * Each frame sets the five pillar bars from GameManager's static scores, and shows or hides the
 * impact arrows for the side the card is being dragged toward.
 */
using UnityEngine;
using UnityEngine.UI;

public class InterfaceManager : MonoBehaviour
{
    public Image scoreAlign;
    public Image scoreEmpower;
    public Image scoreEnergizer;
    public Image scoreKnowledge;
    public Image scoreGrowing;
    public Image scoreAlignImpact;
    public Image scoreEmpowerImpact;
    public Image scoreEnergizerImpact;
    public Image scoreKnowledgeImpact;
    public Image scoreGrowingImpact;

    /// <summary>
    /// The float cast keeps the division from being integer division: a value of 45 with maxValue
    /// 100 fills 0.45 of a bar instead of 0.
    /// </summary>
    void Update()
    {
        //BARRAS DE CARGA
        scoreAlign.fillAmount = (float)GameManager.scoreAlign.scoreValue / GameManager.maxValue;
        scoreEmpower.fillAmount = (float)GameManager.scoreEmpower.scoreValue / GameManager.maxValue;
        scoreEnergizer.fillAmount = (float)GameManager.scoreEnergizer.scoreValue / GameManager.maxValue;
        scoreKnowledge.fillAmount = (float)GameManager.scoreKnowledge.scoreValue / GameManager.maxValue;
        scoreGrowing.fillAmount = (float)GameManager.scoreGrowing.scoreValue / GameManager.maxValue;
        
        //FLECHAS DE IMPACTO EN POSIBLE DECISION
        if (GameManager.direction == "right")
        {
            // An arrow is enlarged to scale 2 only where the chosen side has a nonzero impact;
            // this branch never shrinks arrows.
            if (GameManager.currentCard.sAlignRight != 0)
                scoreAlignImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sEmpowerRight != 0)
                scoreEmpowerImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sEnergizerRight != 0)
                scoreEnergizerImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sKnowledgeRight != 0)
                scoreKnowledgeImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sGrowingRight != 0)
                scoreGrowingImpact.transform.localScale = new Vector3(2f, 2f, 1f);
        }
        else if (GameManager.direction == "left")
        {
            if (GameManager.currentCard.sAlignLeft != 0)
                scoreAlignImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sEmpowerLeft != 0)
                scoreEmpowerImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sEnergizerLeft != 0)
                scoreEnergizerImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sKnowledgeLeft != 0)
                scoreKnowledgeImpact.transform.localScale = new Vector3(2f, 2f, 1f);
            if (GameManager.currentCard.sGrowingLeft != 0)
                scoreGrowingImpact.transform.localScale = new Vector3(2f, 2f, 1f);
        }
        else if (GameManager.direction == "none")
        {
            // Zero scale hides every arrow, and this is the only branch that hides them, so an
            // arrow shown for one side stays until direction returns to none. Before GameManager's
            // first Update, direction is null and no branch runs.
            scoreAlignImpact.transform.localScale = new Vector3(0f, 0f, 0f);
            scoreEmpowerImpact.transform.localScale = new Vector3(0f, 0f, 0f);
            scoreEnergizerImpact.transform.localScale = new Vector3(0f, 0f, 0f);
            scoreKnowledgeImpact.transform.localScale = new Vector3(0f, 0f, 0f);
            scoreGrowingImpact.transform.localScale = new Vector3(0f, 0f, 0f);
        }
    }
}
