public class Item
{
    public string path;
    public string name;
    public string type;
    public float bmp;
    public float startTime;
    public int diamonds;
    public int version;
}
