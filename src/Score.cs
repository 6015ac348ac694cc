/*
 * ScriptableObject holding one score's id, display name and integer value.
 */
using UnityEngine;

[CreateAssetMenu]
public class Score : ScriptableObject
{
    public int scoreId;
    public string scoreName;
    public int scoreValue;
}
