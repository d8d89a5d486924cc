// Stand-in for the native popup of Stan's mobile native plug-in (MNPopup): Show() prints the popup
// and makes it MNPopup.Last; the host answers it with Pick(action title) or Dismiss().
using System;
using System.Collections.Generic;

public class MNPopup
{
    /// <summary>The popup shown last.</summary>
    public static MNPopup Last { get; private set; }

    public string Title { get; private set; }

    public string Message { get; private set; }

    readonly List<KeyValuePair<string, Action>> actions = new List<KeyValuePair<string, Action>>();
    readonly List<Action> dismissListeners = new List<Action>();

    public MNPopup(string title, string message)
    {
        Title = title;
        Message = message;
    }

    IEnumerable<string> ActionTitles
    {
        get { return actions.ConvertAll(a => a.Key); }
    }

    public void AddAction(string title, Action callback)
    {
        actions.Add(new KeyValuePair<string, Action>(title, callback));
    }

    public void AddDismissListener(Action callback)
    {
        dismissListeners.Add(callback);
    }

    public void Show()
    {
        Last = this;
        Console.WriteLine("[Popup] " + Title + ": " + Message + " [" + string.Join("] [", ActionTitles) + "]");
    }

    /// <summary>The player taps the action with this title.</summary>
    public void Pick(string actionTitle)
    {
        actions.Find(a => a.Key == actionTitle).Value();
    }

    /// <summary>The player closes the popup without choosing.</summary>
    public void Dismiss()
    {
        dismissListeners.ForEach(listener => listener());
    }
}
