/// <summary>
/// What an object-click goal counts: the sound or music toggle.
/// </summary>
public enum ClickTarget
{
    Sounds,
    Music
}
