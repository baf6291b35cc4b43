/// <summary>
/// One chat command: who wrote it and the whole message, command word included.
/// </summary>
public class TwitchCommandData
{
    public string Author;
    public string Message;
}
