using System.Collections.Generic;
using Zenject;
using UniRx;

public class MenuExit
{
    public string menu;
    public string exitReason;

    public MenuExit(string menu, string exitReason)
    {
        this.menu = menu;
        this.exitReason = exitReason;
    }

    public Dictionary<string, string> asDictionary()
    {
        Dictionary<string, string> dict = new Dictionary<string, string>();
        dict.Add("Dialog", menu);
        dict.Add("ExitReason", exitReason);
        return dict;
    }
}

// This has been split up between Facebook and Firebase as
// they require slighty different formats for their sets of parameters
public class GameAnalyticsParameters
{
    [Inject]
    GameService game;

    /// <summary>
    /// Dictionary.Add throws if the caller already set "player_level".
    /// </summary>
    public void AddFirebaseParameters(Dictionary<string, string> parameters)
    {
        parameters.Add("player_level", "" + game.PlayerXp.PlayerLevel.Value);
    }

    public void AddFacebookParameters(Dictionary<string, object> parameters)
    {
        parameters.Add("player_level", "" + game.PlayerXp.PlayerLevel.Value);
    }
}
