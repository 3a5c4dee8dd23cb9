/// <summary>
/// Holds a player's avatar supplier and a name that is always passed through
/// Unidecoder.CheckAndTransliteration when set.
/// </summary>
public class GameUser
{
    private string _name;
    
    public AvatarLoader.AvatarSupplier avatar;

    public string name
    {
        get { return _name; }
        set { _name = UnidecodeSharpFork.Unidecoder.CheckAndTransliteration(value); }
    }
}
