// J60 music and sound, J61 the camera.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.U2D;
using UnityEngine.UI;
using Xunit;

public class AudioCameraTests : EngineTest
{
    /// <summary>
    /// Only the name set here matters later: the assertions compare GetPlayingAudio().name against
    /// these track names.
    /// </summary>
    static IntroloopAudio Track(string name) { var a = ScriptableObject.CreateInstance<IntroloopAudio>(); a.name = name; return a; }

    [Fact]
    public void MusicManagerPlaysTracksSwitchesSnapshotsAndSetsVolumesFromTheSave()
    {
        // The callback gives the music manager its tracks and a mixer group before it starts.
        // After Frames(2), the menu track is expected to play on an IntroloopTrack that uses this
        // same group.
        var gm = NewGameManager(g =>
        {
            g.musicManager.mainMenuMusic = Track("menu");
            g.musicManager.bossMusic1 = Track("boss");
            g.musicManager.gameMusic = new[] { Track("g0"), Track("g1"), Track("g2"), Track("g3") };
            g.musicManager.musicGroup = new AudioMixerGroup();
        });
        // The save's volumes are set before Frames(2) and checked after it. Music volume 10 is
        // expected to read back as -20 dB on MusicVolume, and sound volume 0 as -200 dB on
        // EffectsVolume.
        gm.saveLoad.musicVolume = 10;
        gm.saveLoad.soundVolume = 0;
        Frames(2);
        var music = gm.musicManager;
        Assert.Equal("menu", IntroloopPlayer.Instance.GetPlayingAudio().name);
        Assert.Same(music.musicGroup, Object.FindObjectOfType<IntroloopTrack>().mixerGroup);
        Assert.True(music.mixer.GetFloat("MusicVolume", out float musicDb));
        Assert.Equal(-20f, musicDb);
        music.mixer.GetFloat("EffectsVolume", out float effectsDb);
        Assert.Equal(-200f, effectsDb);

        // Sorting a copy checks that ShuffleMusicOrder leaves gameMusicOrder a permutation of the
        // four track indices, with none lost or repeated. The live order is then left unsorted for
        // the next step.
        music.ShuffleMusicOrder();
        var order = (int[])gm.runSettings.gameMusicOrder.Clone();
        System.Array.Sort(order);
        Assert.Equal(new[] { 0, 1, 2, 3 }, order);
        // For levelNumber 2, ChangeClip("GameMusic") is expected to play g + gameMusicOrder[1],
        // that is, slot 1 of the shuffled order rather than slot 2.
        gm.runSettings.levelNumber = 2;
        music.ChangeClip("GameMusic", 1f);
        Assert.Equal("g" + gm.runSettings.gameMusicOrder[1], IntroloopPlayer.Instance.GetPlayingAudio().name);
        // Snapshot index 2 is expected to be named Pause. A clip name that matches nothing must
        // leave that snapshot in place.
        music.ChangeSnapShot(2, 0f);
        Assert.Equal("Pause", music.mixer.currentSnapshot.name);
        music.ChangeClip("NoSuchMusic", 1f);
        Assert.Equal("Pause", music.mixer.currentSnapshot.name);

        // StopMusic is not checked at once: only after Engine.Seconds(2.5f) must GetPlayingAudio
        // return null.
        music.StopMusic();
        Engine.Seconds(2.5f);
        Assert.Null(IntroloopPlayer.Instance.GetPlayingAudio());
    }

    [Fact]
    public void SoundEffectsUseSourcesInTurnAndDropFarSounds()
    {
        var gm = NewGameManager();
        var effects = new GameObject("Sounds").AddComponent<GameSoundEffects>();
        // Two AudioSource children give GameSoundEffects two sources, which the assertions reach
        // as audio[0] and audio[1].
        for (int i = 0; i < 2; i++) new GameObject("Source" + i).AddComponent<AudioSource>().transform.SetParent(effects.transform);
        gm.soundEffetcs = effects;
        gm.playerAttack = new GameObject("Player").AddComponent<PlayerAttack>();
        var clip = AudioClip.Create("hit", 44100, 1, 44100, false);
        Frames(1);
        // With the distance check on, a sound 30 units along x must not start source 0. The next
        // two calls with the check off start source 0 and then source 1, the second at its own
        // volume 0.5.
        effects.PlayAudio(clip, 1f, 1f, 0.8f, 0, true, new Vector3(30, 0, 0));
        Assert.False(effects.audio[0].isPlaying);
        effects.PlayAudio(clip, 1f, 1f, 0.8f, 0, false, Vector3.zero);
        effects.PlayAudio(clip, 1f, 1f, 0.5f, 1, false, Vector3.zero);
        Assert.True(effects.audio[0].isPlaying && effects.audio[1].isPlaying);
        Assert.Equal(0.5f, effects.audio[1].volume);

        // ClickSound on a Button is expected to play its clip as a one-shot through an AudioSource
        // on the button's object when onClick fires.
        var button = new GameObject("Button").AddComponent<Button>();
        var click = button.gameObject.AddComponent<ClickSound>();
        click.sound = clip;
        Frames(1);
        button.onClick.Invoke();
        Assert.Same(clip, button.GetComponent<AudioSource>().lastOneShot);

        // The object starts inactive so the private fields can be set by reflection before
        // anything on it runs. Activating it must then play pop at volume 0.7 on one of the effect
        // sources.
        var onAwake = new GameObject("Spawned");
        onAwake.SetActive(false);
        var sound = onAwake.AddComponent<PlaySoundOnAwakeWithGamemanager>();
        var pop = AudioClip.Create("pop", 44100, 1, 44100, false);
        foreach (var (field, value) in new (string, object)[] { ("audioClip", pop), ("minPitch", 1f), ("maxPitch", 1f), ("volume", 0.7f), ("soundID", 2) })
            typeof(PlaySoundOnAwakeWithGamemanager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(sound, value);
        Frames(1);
        onAwake.SetActive(true);
        Assert.Contains(effects.audio, a => a.clip == pop && a.isPlaying && a.volume == 0.7f);
    }

    [Fact]
    public void CameraFollowsItsTargetChangesSizeWithModeAndShakesBack()
    {
        var gm = NewGameManager();
        var rig = new GameObject("CameraRig");
        // The camera is a child of the rig: following is checked on the camera's own position,
        // shaking on the rig's, so each motion can be asserted alone.
        var cam = new GameObject("Main Camera");
        cam.transform.SetParent(rig.transform);
        var controller = cam.AddComponent<CameraController>();
        controller.mainCamera = cam.AddComponent<Camera>();
        controller.inGameUICamera = new GameObject("UICamera").AddComponent<Camera>();
        controller.pixelCameras = new[] { cam.AddComponent<PixelPerfectCamera>() };
        controller.smoothTime = 5f;
        controller.pixels = 32f;
        var target = new GameObject("Target");
        target.transform.position = new Vector3(4, 2, 0);
        Frames(1);
        // The target is set only after the first frame. With smoothTime 5, after 3 seconds the
        // camera is expected within 0.1 of (4, 2, -10): the target's x and y at z -10.
        controller.target = target;
        Engine.Seconds(3f);
        Assert.True(Vector3.Distance(new Vector3(4, 2, -10), cam.transform.position) < 0.1f);

        // camSizeMode 3 is expected to give orthographic size 7 and switch the pixel-perfect
        // camera off; mode 0 switches it on again.
        gm.camSizeMode = 3;
        controller.UpdateCamMode();
        Assert.Equal(7f, controller.mainCamera.orthographicSize);
        Assert.False(controller.pixelCameras[0].enabled);
        gm.camSizeMode = 0;
        controller.UpdateCamMode();
        Assert.True(controller.pixelCameras[0].enabled);

        // After ScreenShake(0.5) the rig must be off zero within three frames and exactly back at
        // zero after one more second.
        controller.ScreenShake(0.5f);
        Frames(3);
        Assert.NotEqual(Vector3.zero, rig.transform.position);
        Engine.Seconds(1f);
        Assert.Equal(Vector3.zero, rig.transform.position);

        // With screenShakeAmount 0, ShakeToDirection must leave the camera where following put it,
        // still within 0.1 of (4, 2, -10).
        gm.saveLoad.screenShakeAmount = 0;
        controller.ShakeToDirection(1, 1);
        Assert.True(Vector3.Distance(new Vector3(4, 2, -10), cam.transform.position) < 0.1f);
    }
}
