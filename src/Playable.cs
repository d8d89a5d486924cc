/// <summary>
/// Something that plays a sound when asked.
/// </summary>
public interface Playable
{
    void Play();
}
