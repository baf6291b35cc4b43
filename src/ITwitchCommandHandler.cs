/// <summary>
/// A chat command that CommandCollection runs by name.
/// </summary>
public interface ITwitchCommandHandler
{
    void HandleCommmand(TwitchCommandData data);
}
