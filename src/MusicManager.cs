/*
 * Plays music through IntroloopPlayer, switches mixer snapshots by number and turns the saved
 * volume settings into mixer levels. Start looks up the five snapshots by name, starts the menu
 * music, applies the volumes and assigns the music group to every IntroloopTrack it finds.
 * ChangeClip reads the run's level number and its shuffled gameMusicOrder, which ShuffleMusicOrder
 * fills, to choose the level track.
 */
using UnityEngine;
using UnityEngine.Audio;

public class MusicManager : MonoBehaviour {
    public IntroloopAudio mainMenuMusic, cutsceneMusic, bossMusic1;
    public IntroloopAudio[] gameMusic;
    public AudioMixerGroup musicGroup, gameEffetcsGroup, uiEffectsGroup;
    private IntroloopTrack[] tracks;

    [Space(10f)]
    public AudioMixer mixer;
    private AudioMixerSnapshot unpauseSnapShot;
    private AudioMixerSnapshot pauseSnapShot;
    private AudioMixerSnapshot endGameSnapShot;
    private AudioMixerSnapshot slowMotionSnapShot;
    private AudioMixerSnapshot tutorialSnapShot;




    // --ON START--
    private void Start() {
        // These names must match the snapshot names in the mixer asset, since ChangeSnapShot calls
        // TransitionTo on what FindSnapshot returns.
        unpauseSnapShot = mixer.FindSnapshot("Unpause");
        pauseSnapShot = mixer.FindSnapshot("Pause");
        endGameSnapShot = mixer.FindSnapshot("EndGame");
        slowMotionSnapShot = mixer.FindSnapshot("SlowMotion");
        tutorialSnapShot = mixer.FindSnapshot("Tutorial");



        ChangeClip("MenuMusic", 1f);
        SetSoundVolume();
        // Only tracks that exist at this point get the music group.
        tracks = FindObjectsOfType<IntroloopTrack>();
        for(int i = 0; i < tracks.Length; i += 1) {
            tracks[i].SetMixerGroup(musicGroup);
        }
    }







    /// <summary>
    /// The numbers map as 1 unpause, 2 pause, 3 end game, 4 slow motion and 5 tutorial; any other
    /// number leaves the current snapshot in place.
    /// </summary>
    public void ChangeSnapShot(int snapShotNum, float transitionSpeed)
    {
        if(snapShotNum == 1)
        {
            unpauseSnapShot.TransitionTo(transitionSpeed);
        }
        else if (snapShotNum == 2)
        {
            pauseSnapShot.TransitionTo(transitionSpeed);
        }
        else if (snapShotNum == 3)
        {
            endGameSnapShot.TransitionTo(transitionSpeed);
        }
        else if (snapShotNum == 4)
        {
            slowMotionSnapShot.TransitionTo(transitionSpeed);
        }
        else if(snapShotNum == 5)
        {
            tutorialSnapShot.TransitionTo(transitionSpeed);
        }
    }
    public void ChangeClip(string musicName, float transitionSpeed)
    {
        // Each known track also moves to the unpause snapshot; an unknown name returns with the
        // music and snapshot unchanged.
        switch (musicName)
        {
            case "MenuMusic":
                IntroloopPlayer.Instance.Play(mainMenuMusic);
                ChangeSnapShot(1, transitionSpeed);
                break;
            case "GameMusic":
                Debug.Log("Change to game music 2");
                // Level numbers start at 1, so level 1 takes order slot 0. Clamping keeps later
                // levels on the last slot: with 4 slots, level 6 gives 5, which is clamped to 3.
                int musicOrderNum = GameManager.instance.runSettings.levelNumber - 1;
                musicOrderNum = Mathf.Clamp(musicOrderNum, 0, GameManager.instance.runSettings.gameMusicOrder.Length - 1);
                IntroloopPlayer.Instance.Play(gameMusic[GameManager.instance.runSettings.gameMusicOrder[musicOrderNum]]);
                ChangeSnapShot(1, transitionSpeed);
                break;
            case "BossMusic":
                IntroloopPlayer.Instance.Play(bossMusic1);
                ChangeSnapShot(1, transitionSpeed);
                break;
            case "CutsceneMusic":
                IntroloopPlayer.Instance.Play(cutsceneMusic);
                ChangeSnapShot(1, transitionSpeed);
                break;
            default:
                return;
        }
    }
    public void ShuffleMusicOrder()
    {
        // The order is reset to 0 to 3 before shuffling, so any earlier order has no effect on the
        // result.
        GameManager.instance.runSettings.gameMusicOrder = new int[] { 0, 1, 2, 3};
        // Four passes each swap every position with a random one, so gameMusicOrder always holds
        // each of 0 to 3 exactly once.
        for (int i = 0; i < 4; i += 1)
        {
            for (int j = 0; j < GameManager.instance.runSettings.gameMusicOrder.Length; j += 1)
            {
                int randNum = Random.Range(0, GameManager.instance.runSettings.gameMusicOrder.Length);
                int tempNum = GameManager.instance.runSettings.gameMusicOrder[randNum];
                GameManager.instance.runSettings.gameMusicOrder[randNum] = GameManager.instance.runSettings.gameMusicOrder[j];
                GameManager.instance.runSettings.gameMusicOrder[j] = tempNum;
            }
        }
    }
    public void StopMusic(float fadeTime = 2f)
    {
        IntroloopPlayer.Instance.StopFade(fadeTime);
    }

    public void SetSoundVolume()
    {
        // Saved volume v becomes (v - 20) * 2 decibels: v 20 gives 0 and v 10 gives -20.
        float musicVolume = (GameManager.instance.saveLoad.musicVolume - 20) * 2;
        // Volumes at or below -40, such as v 0, are pushed down to -200 so the channel is
        // effectively silent.
        if(musicVolume <= - 40)
        {
            musicVolume = -200;
        }
        mixer.SetFloat("MusicVolume", musicVolume);




        // EFFECTS
        float effectsVolume = (GameManager.instance.saveLoad.soundVolume - 20) * 2;
        if (effectsVolume <= -40)
        {
            effectsVolume = -200;
        }
        mixer.SetFloat("EffectsVolume", effectsVolume);
        // The effects threshold follows one decibel below the effects volume, so the two always
        // move together.
        mixer.SetFloat("EffectsThreshold", effectsVolume - 1);
    }
}
