/*
 * Runs the Twitch settings menu. Start registers the menu with GameManager.instance.twitch, copies
 * saved credentials and integration flags from GameManager.instance.saveLoad into the inputs and
 * toggles, and then draws the UI. TryConnect either closes the chat client or saves the typed
 * credentials and connects, while Update polls the connection flag every frame to relabel the
 * button. Toggle and arrow handlers edit saveLoad.twitchEnabledThings and saveLoad.twitchSettings
 * in place, and each ends with SetUI. SetUI redraws the shadows and three setting labels: votes
 * needed (index 0), name opacity percent (index 1) and relic-picking timer (index 2).
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Assets.SimpleLocalization;


public class TwitchIntegrationsMenu : MonoBehaviour {
    [Header("CONNECT STUFF")]
    public TMP_InputField userNameInput;
    public TMP_InputField channelNameInput;
    public TMP_InputField OauthPasswordInput;
    public Button exitButton;
    public Button connectButton;
    public TextMeshProUGUI connectButtonText;
    public Button twitchMainMenuButton;
    public TextMeshProUGUI errorHeaderText;
    public TextMeshProUGUI errorText;

    [Header("TOGGLES")]
    public Toggle[] enableToggles;
    public Image[] integrationsShadows;

    [Header("ARROWS")]
    public Button[] arrows1;
    public Button[] arrows2;
    public Button[] arrows3;

    [Header("RELIC PICKING")]
    public TextMeshProUGUI relicPickingTimerText;

    [Header("SPAWNING STUFF")]
    public TextMeshProUGUI votesNeededText;

    [Header("BECOME ENEMY STUFF")]
    public TextMeshProUGUI nameOpacityText;
    public TextMeshProUGUI[] namesText;

    /// <summary>
    /// Setting Toggle.isOn raises onValueChanged when the value changes, so this flag stays true
    /// while Start loads the toggles.
    /// </summary>
    bool initializing = true; //To stop the game from putting the (playerprefs) into the Toggled bools


    void Start() {
        // Stores this menu on the shared Twitch object before the rest of Start runs.
        GameManager.instance.twitch.twitchMenu = this;

        userNameInput.text = GameManager.instance.saveLoad.twitchUsername;
        channelNameInput.text = GameManager.instance.saveLoad.twitchChannelName;
        OauthPasswordInput.text = GameManager.instance.saveLoad.twitchPassword;

        initializing = true;
        // Toggle i reads twitchEnabledThings[i], so that saved array needs at least as many
        // entries as enableToggles.
        for (int i = 0; i < enableToggles.Length; i++)
            enableToggles[i].isOn = GameManager.instance.saveLoad.twitchEnabledThings[i];
        initializing = false;

        SetUI();
    }

    public void OpenOuathPassLink() {
        Application.OpenURL("https://twitchapps.com/tmi/");
    }

    public void DisplayErrorMessage(string message) { // Example that I recieved: ":tmi.twitch.tv NOTICE * :Login authentication failed"
        // For the sample message, splitting on ':' gives "", "tmi.twitch.tv NOTICE * " and "Login
        // authentication failed", so the last part is the readable reason. Messages without NOTICE
        // leave both texts unchanged.
        string[] parts = message.Split(':');

        if (message.Contains("NOTICE")) { //Something went wrong
            errorHeaderText.text = LocalizationManager.Localize("Twitch.SomethingWrong");
            errorText.text = parts[parts.Length - 1]; //Will be the very last messages that the Twitch API sent through
        }
    }

    void Update() {
        // This runs every frame, so while connected it keeps overwriting both error texts. An
        // error shown by DisplayErrorMessage therefore stays visible only while disconnected.
        if (GameManager.instance.twitch.hasConnected) { //Change the Connect Button to a DIsconnect button
            connectButtonText.text = LocalizationManager.Localize("Twitch.Disconnect");
            // The rich-text color tag tints the Connected header green.
            errorHeaderText.text = "<color=#90DB54>" + LocalizationManager.Localize("Twitch.Connected") + "</color>";
            errorText.text = "";
        }
        else
            connectButtonText.text = LocalizationManager.Localize("Twitch.Connect");
    }

    public void TryConnect() {
        // The flag is cleared before the client is closed, so Update switches the button back to
        // Connect on the next frame.
        if (GameManager.instance.twitch.hasConnected) { //The player wants to disconnect
            GameManager.instance.twitch.hasConnected = false;
            errorHeaderText.text = LocalizationManager.Localize("Twitch.Disconnected");
            errorText.text = "";
            GameManager.instance.twitch._twitchClient.Close();
        }
        else { //The player wants to connect to Twitch chat
            // The saved fields keep the casing as typed, while the credentials used to connect
            // lowercase the channel and user names.
            GameManager.instance.saveLoad.twitchUsername = userNameInput.text;
            GameManager.instance.saveLoad.twitchChannelName = channelNameInput.text;
            GameManager.instance.saveLoad.twitchPassword = OauthPasswordInput.text;

            GameManager.instance.twitch.credentials = new TwitchCredentials {
                ChannelName = channelNameInput.text.ToLower(),
                Username = userNameInput.text.ToLower(),
                Password = OauthPasswordInput.text //Needs https://twitchapps.com/tmi/ website connected to a Twitch account - see on website for further instructions
            };

            GameManager.instance.twitch.Connect(new CommandCollection()); //Connects to the chat if possible
        }
    }

    public void ToggleTwitchIntegration(int integrationNum) {
        // The saved flag is flipped rather than read from the toggle, so saved state and toggle
        // agree only if each toggle change calls this exactly once.
        if (initializing == false)
            GameManager.instance.saveLoad.twitchEnabledThings[integrationNum] = !GameManager.instance.saveLoad.twitchEnabledThings[integrationNum];

        switch (integrationNum) { //All intergrations can have special code
            // This case is not guarded by initializing, so it also runs for calls made while Start
            // loads the toggles.
            case 1:
                GameManager.instance.twitch.userNamesForEnemies = new List<string>(); //If anyone has activated make me an enemy, purge the list
                break;
        }

        SetUI();
    }


    /// <summary>
    /// A shadow is shown over each disabled integration. Setting 1 is a percent that becomes the
    /// alpha of every name text; for example, 70 gives alpha 0.7 and the label 70%.
    /// </summary>
    void SetUI() {
        //Update the shadows
        for (int i = 0; i < integrationsShadows.Length; i++)
            integrationsShadows[i].enabled = (GameManager.instance.saveLoad.twitchEnabledThings[i] == false);

        //Update the texts and arrows
        votesNeededText.text = GameManager.instance.saveLoad.twitchSettings[0].ToString();
        nameOpacityText.text = GameManager.instance.saveLoad.twitchSettings[1].ToString() + "%";
        relicPickingTimerText.text = GameManager.instance.saveLoad.twitchSettings[2].ToString();
        for (int i = 0; i < namesText.Length; i++)
            namesText[i].color = new Color(1f, 1f, 1f, GameManager.instance.saveLoad.twitchSettings[1] / 100f);
    }


    public void OpenMenu() {
        gameObject.SetActive(true);
        // Selecting the user name field gives it keyboard focus when the menu opens.
        userNameInput.Select();
    }

    public void CloseMenu() {
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Steps the vote threshold along a 1-2-5 ladder whose step size grows with the value. Raising
    /// gives 7 to 8, 10 to 15, 50 to 60 and 100 to 120. Lowering uses &lt;= bounds so it walks the
    /// same ladder back: 15 to 10, 60 to 50, 120 to 100.
    /// </summary>
    public void ChangeNumberOfVotesForSpawning(bool raise) {
        if (raise) {
            if (GameManager.instance.saveLoad.twitchSettings[0] < 10)
                GameManager.instance.saveLoad.twitchSettings[0] += 1;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 50)
                GameManager.instance.saveLoad.twitchSettings[0] += 5;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 100)
                GameManager.instance.saveLoad.twitchSettings[0] += 10;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 200)
                GameManager.instance.saveLoad.twitchSettings[0] += 20;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 500)
                GameManager.instance.saveLoad.twitchSettings[0] += 50;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 1000)
                GameManager.instance.saveLoad.twitchSettings[0] += 100;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 2000)
                GameManager.instance.saveLoad.twitchSettings[0] += 200;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 5000)
                GameManager.instance.saveLoad.twitchSettings[0] += 500;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 10000)
                GameManager.instance.saveLoad.twitchSettings[0] += 1000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 20000)
                GameManager.instance.saveLoad.twitchSettings[0] += 2000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 50000)
                GameManager.instance.saveLoad.twitchSettings[0] += 5000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 100000)
                GameManager.instance.saveLoad.twitchSettings[0] += 10000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 200000)
                GameManager.instance.saveLoad.twitchSettings[0] += 20000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 500000)
                GameManager.instance.saveLoad.twitchSettings[0] += 50000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] < 1000000)
                GameManager.instance.saveLoad.twitchSettings[0] += 100000;
        }
        else {
            // Values of 1 or less become 1, so the threshold cannot go below 1. Above 1000000 no
            // branch matches and lowering does nothing, just as raising does nothing at 1000000 or
            // more.
            if (GameManager.instance.saveLoad.twitchSettings[0] <= 1)
                GameManager.instance.saveLoad.twitchSettings[0] = 1;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 10)
                GameManager.instance.saveLoad.twitchSettings[0] -= 1;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 50)
                GameManager.instance.saveLoad.twitchSettings[0] -= 5;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 100)
                GameManager.instance.saveLoad.twitchSettings[0] -= 10;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 200)
                GameManager.instance.saveLoad.twitchSettings[0] -= 20;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 500)
                GameManager.instance.saveLoad.twitchSettings[0] -= 50;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 1000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 100;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 2000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 200;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 5000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 500;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 10000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 1000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 20000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 2000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 50000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 5000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 100000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 10000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 200000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 20000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 500000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 50000;
            else if (GameManager.instance.saveLoad.twitchSettings[0] <= 1000000)
                GameManager.instance.saveLoad.twitchSettings[0] -= 100000;
        }
        // Only SetUI refreshes these labels after Start, so every setting change ends by
        // redrawing.
        SetUI();
    }


    /// <summary>
    /// Opacity moves in steps of 10 and is clamped to the range 10 to 100. For example, 95 raised
    /// becomes 100 and 15 lowered becomes 10.
    /// </summary>
    public void ChangeOpacityForEnemyNames(bool raise) {
        if (raise) {
            GameManager.instance.saveLoad.twitchSettings[1] += 10;
            if (GameManager.instance.saveLoad.twitchSettings[1] > 100)
                GameManager.instance.saveLoad.twitchSettings[1] = 100;
        }
        else {
            GameManager.instance.saveLoad.twitchSettings[1] -= 10;
            if (GameManager.instance.saveLoad.twitchSettings[1] < 10)
                GameManager.instance.saveLoad.twitchSettings[1] = 10;
        }
        SetUI();
    }


    /// <summary>
    /// The timer steps by 5 and is clamped to the range 5 to 60. For example, 58 raised becomes 60
    /// and 7 lowered becomes 5.
    /// </summary>
    public void ChangeTimerForRelicPicking(bool raise) {
        if (raise) {
            GameManager.instance.saveLoad.twitchSettings[2] += 5;
            if (GameManager.instance.saveLoad.twitchSettings[2] > 60)
                GameManager.instance.saveLoad.twitchSettings[2] = 60;
        }
        else {
            GameManager.instance.saveLoad.twitchSettings[2] -= 5;
            if (GameManager.instance.saveLoad.twitchSettings[2] < 5)
                GameManager.instance.saveLoad.twitchSettings[2] = 5;
        }
        SetUI();
    }
}
