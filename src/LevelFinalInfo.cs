/*
 * Carries one level's id, name, Spanish and English end texts and image path; the constructor
 * copies its arguments into the fields unchanged.
 */
using UnityEngine;

public class LevelFinalInfo
{
    public int Id;
    public string Name;
    public string TextEndES;
    public string TextEndEN;
    public string ImagenEnd;
    
    public LevelFinalInfo(int id, string name, string textEndEs, string textEndEN, string imagenEnd)
    {
        this.Id = id;
        this.Name = name;
        this.TextEndES = textEndEs;
        this.TextEndEN = textEndEN;
        this.ImagenEnd = imagenEnd;
    }
}
