/// <summary>
/// Data for one song: path, display name, type, bpm, diamond price and version.
/// </summary>
public class Item
{
    public string path;
    public string name;
    public string type;
    public float bpm;
    public float startTime;
    public int diamonds;
    public int version;
}
