/*
 * Tests how one card choice changes the five scores GameManager holds in static Score objects,
 * each kept within 0 to 100. No scene is loaded. The test starts from Host.Reset and builds plain
 * Score and Card objects in code.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ScoringTests
{
    static Score NewScore(int value)
    {
        Score score = ScriptableObject.CreateInstance<Score>();
        score.scoreValue = value;
        return score;
    }

    [Fact]
    public void EachChoiceAddsTheCardsFiveDeltasAndClampsEachScore()
    {
        Host.Reset();
        GameManager.scoreAlign = NewScore(95);
        GameManager.scoreEmpower = NewScore(3);
        GameManager.scoreEnergizer = NewScore(50);
        GameManager.scoreKnowledge = NewScore(50);
        GameManager.scoreGrowing = NewScore(100);
        Card card = ScriptableObject.CreateInstance<Card>();
        card.sAlignRight = 10;
        card.sEmpowerRight = -10;
        card.sEnergizerRight = 5;
        card.sKnowledgeRight = -5;
        card.sAlignLeft = -20;
        card.sGrowingLeft = -100;

        // Right adds each right delta. 95+10=105 is clamped to 100 and 3-10=-7 is clamped to 0.
        // 50+5=55 and 50-5=45. Growing stays at 100 because its right delta was never set, so it
        // is 0.
        card.Right();

        Assert.Equal(new[] { 100, 0, 55, 45, 100 }, new[] { GameManager.scoreAlign.scoreValue, GameManager.scoreEmpower.scoreValue,
            GameManager.scoreEnergizer.scoreValue, GameManager.scoreKnowledge.scoreValue, GameManager.scoreGrowing.scoreValue });

        // Left applies only the left deltas: 100-20=80 and 100-100=0, with the rest unchanged.
        card.Left();

        Assert.Equal(new[] { 80, 0, 55, 45, 0 }, new[] { GameManager.scoreAlign.scoreValue, GameManager.scoreEmpower.scoreValue,
            GameManager.scoreEnergizer.scoreValue, GameManager.scoreKnowledge.scoreValue, GameManager.scoreGrowing.scoreValue });
    }
}
