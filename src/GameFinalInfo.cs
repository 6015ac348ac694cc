/*
 * Plain holder for one Games row's ending data: id, name, Spanish and English ending texts, and
 * the Resources path of the ending image, all set through the constructor.
 */
using UnityEngine;

public class GameFinalInfo
{
    public int Id;
    public string Name;
    public string TextEndES;
    public string TextEndEN;
    public string ImagenEnd;
    

    public GameFinalInfo(int id, string name, string textEndEs, string textEndEN, string imagenEnd)
    {  
        Id = id;
        Name = name;
        TextEndES = textEndEs;
        TextEndEN = textEndEN;
        ImagenEnd = imagenEnd;
    }

}
