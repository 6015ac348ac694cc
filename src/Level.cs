/// <summary>
/// Holds a level's numeric id and display name, set through the constructor.
/// </summary>
public class Level {
    public int Id;
    public string Name;

    public Level(int id, string name) {
        Id = id;
        Name = name;
    }
}
