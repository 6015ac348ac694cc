/*
 * Holds a saved play's id, name and the id of its current level.
 */
using UnityEngine;

public class Play
{
    public int Id;
    public string Name;
    public int IdCurrentLevel;
    

    public Play(int id, string name, int idCurrentLevel)
    {
        Id = id;
        Name = name;
        IdCurrentLevel = idCurrentLevel;
    }
}
