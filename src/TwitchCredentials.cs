/// <summary>
/// Login for the chat connection: the channel to join, the account name and its OAuth password,
/// as TwitchChat.Connect sends them.
/// </summary>
[System.Serializable]
public class TwitchCredentials
{
    public string ChannelName;
    public string Username;
    public string Password;
}
