/*
 * Applies a player's choice on this card to the five shared scores kept as static fields on
 * GameManager. Left and Right each add their side's five deltas, clamp every score to
 * GameManager.minValue..maxValue, and ask ScoreDisplay to refresh the total. The GameManager score
 * objects must exist before either method is called.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Nueva Tarjeta", menuName = "Tarjetas/Crear tarjeta")]
public class Card : ScriptableObject
{
    public int cardID;
    public string cardName, characterName;
    public Sprite sprite;
    public string cardText, cardTextES, cardTextEN;
    public string leftQuote, leftQuoteES, leftQuoteEN;
    public string rightQuote, rightQuoteES, rightQuoteEN;
    /// <summary>
    /// Per-score changes for a left choice: each field is added to the matching GameManager score
    /// by Left; negative values lower it.
    /// </summary>
    public int sAlignLeft, sEmpowerLeft, sEnergizerLeft, sKnowledgeLeft, sGrowingLeft;
    /// <summary>
    /// Per-score changes for a right choice, used the same way by Right.
    /// </summary>
    public int sAlignRight, sEmpowerRight, sEnergizerRight, sKnowledgeRight, sGrowingRight;

    /// <summary>
    /// Adds all five left deltas first and clamps afterwards, so each score is limited on its own:
    /// with maxValue 100, a score of 95 plus sAlignLeft 10 ends at 100.
    /// </summary>
    public void Left()
    {
        GameManager.scoreAlign.scoreValue += sAlignLeft;
        GameManager.scoreEmpower.scoreValue += sEmpowerLeft;
        GameManager.scoreEnergizer.scoreValue += sEnergizerLeft;
        GameManager.scoreKnowledge.scoreValue += sKnowledgeLeft;
        GameManager.scoreGrowing.scoreValue += sGrowingLeft;

        // Clamping keeps every score inside the GameManager range however large the deltas are.
        GameManager.scoreAlign.scoreValue = Mathf.Clamp(GameManager.scoreAlign.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreEmpower.scoreValue = Mathf.Clamp(GameManager.scoreEmpower.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreEnergizer.scoreValue = Mathf.Clamp(GameManager.scoreEnergizer.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreKnowledge.scoreValue = Mathf.Clamp(GameManager.scoreKnowledge.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreGrowing.scoreValue = Mathf.Clamp(GameManager.scoreGrowing.scoreValue, GameManager.minValue, GameManager.maxValue);

        // Runs after all five scores are clamped, so the refreshed total sees only values already
        // inside the range.
        ScoreDisplay.UpdateTotalScore();
    }
    /// <summary>
    /// Same steps as Left, using the right-side deltas.
    /// </summary>
    public void Right()
    {
        GameManager.scoreAlign.scoreValue += sAlignRight;
        GameManager.scoreEmpower.scoreValue += sEmpowerRight;
        GameManager.scoreEnergizer.scoreValue += sEnergizerRight;
        GameManager.scoreKnowledge.scoreValue += sKnowledgeRight;
        GameManager.scoreGrowing.scoreValue += sGrowingRight;

        GameManager.scoreAlign.scoreValue = Mathf.Clamp(GameManager.scoreAlign.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreEmpower.scoreValue = Mathf.Clamp(GameManager.scoreEmpower.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreEnergizer.scoreValue = Mathf.Clamp(GameManager.scoreEnergizer.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreKnowledge.scoreValue = Mathf.Clamp(GameManager.scoreKnowledge.scoreValue, GameManager.minValue, GameManager.maxValue);
        GameManager.scoreGrowing.scoreValue = Mathf.Clamp(GameManager.scoreGrowing.scoreValue, GameManager.minValue, GameManager.maxValue);

        ScoreDisplay.UpdateTotalScore();
    }
}
