/*
 * Drives a numbered cutscene, with cutScenesID choosing one of three sequences. SceneChange
 * advances currentScene and pushes it to the animator. At the sequence's final step it loads the
 * next level and sets tutorial and music state. ChangeText feeds the matching TextAsset to the
 * text box, while the other public methods add per-step effects, talk sounds and bartender mouth
 * moves. Update opens the text box on an attack, submit or left click, and text-animator events
 * recolour the shown text.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.VFX;
using UnityEngine.InputSystem;
using Febucci.UI;

public class CutSceneManager : MonoBehaviour {
    public int cutScenesID = 1;

    public TextBoxManager textBoxManager;

    public float screenShakeAmount;

    public Animator myAnim;
    public CameraController cameraController;
    public TextAsset[] texts;
    public int currentScene;
    public BartenderCutscene[] bartenders;
    public AudioSource audio;
    public AudioClip talkSound;
    private PlayerInput playerInput;
    private int typeCounter;

    public TextAnimatorPlayer textAnimatorPlayer;
    public TextMeshProUGUI shownText;
    public Color[] textColors;

    void Start() {
        Debug.Log("Cutscenes " + cutScenesID + " start");
        playerInput = GameManager.instance.playerInput;
    }

    public void TypeSound() {
        typeCounter++;
        // Plays on every third call and then resets: calls 1 and 2 are silent, and call 3 plays at
        // a pitch of 0.7–0.8. Without a talkSound the counter just keeps rising.
        if (typeCounter >= 3 && talkSound) {
            audio.pitch = Random.Range(0.7f, 0.8f);
            audio.PlayOneShot(talkSound);
            typeCounter = 0;
        }
    }

    public void BartenderMouth() {
        for (int i = 0; i < bartenders.Length; i++) {
            if (bartenders[i].isActiveAndEnabled) {
                bartenders[i].OpenMouth();
            }
        }
    }

    private void Update() {
        if (GameManager.instance.gameIsPaused) {
            return;
        }

        // The cursor shows only when mouse aim is on and the active scheme is Keyboard&Mouse.
        if (GameManager.instance.saveLoad.mouseAimEnabled && GameManager.instance.playerInput.currentControlScheme == "Keyboard&Mouse") {
            Cursor.visible = true;
        }
        else {
            Cursor.visible = false;
        }

        if (playerInput.actions["Attack"].WasPressedThisFrame() || playerInput.actions["Submit"].WasPressedThisFrame() || Mouse.current.leftButton.wasPressedThisFrame) {
            if (!textBoxManager.isActive) {
                textBoxManager.EnableTextBox();
            }
        }
    }

    public void SceneChange() {
        currentScene++;
        // Sequences 2 and 3 use animator actions offset by 4: with cutScenesID 2 and currentScene
        // 3, ActionNum is 7.
        myAnim.SetInteger("ActionNum", currentScene + (cutScenesID == 2 ? 4 : 0) + (cutScenesID == 3 ? 4 : 0));
        
        // Sequence 3 ends at its second step and the others at their sixth; ActionNum is still set
        // on that last step before the level load.
        if (currentScene >= 6 || (currentScene >= 2 && cutScenesID == 3)) {
            if (cutScenesID == 1) {
                GameManager.instance.LoadLevel("Tutorial");
                GameManager.instance.saveLoad.tutorialNum = 1;
                GameManager.instance.musicManager.ChangeSnapShot(5, 1.5f);
            }
            else if (cutScenesID == 2) {
                GameManager.instance.LoadLevel("GM_Boss4");
                GameManager.instance.saveLoad.tutorialNum = 4;
                GameManager.instance.musicManager.StopMusic();
            }
            else if (cutScenesID == 3) {
                GameManager.instance.LoadLevel("GM_Boss4");
                GameManager.instance.saveLoad.tutorialNum = 5;
                GameManager.instance.musicManager.StopMusic();
            }
        }
    }

    public void SceneChange1() {
        
    }

    public void SceneChange2() {
    }

    public void SceneChange3() {
        if (cutScenesID == 1) {
			// Starts a screen shake that SceneChange4 cancels.
			cameraController.ScreenShake(900000);
        }
    }

    public void SceneChange4() {
        if (cutScenesID == 1) {
            cameraController.CancelScreenShake();
            GameManager.instance.musicManager.ChangeSnapShot(1, 3);
        }
    }

    public void SceneChange5() {
        
    }

    public void SceneChange6() {
        
    }

    public void SceneChange7() {
        
    }

    public void SceneChange8() {
        
    }

    public void SceneChange9() {
        
    }

    public void ChangeText() {
        // currentScene is 1 after the first SceneChange, so that step reads texts[0]; calling this
        // before any SceneChange uses index -1 and throws.
        textBoxManager.ReloadScript(texts[currentScene - 1]);
        textBoxManager.EnableTextBox();
    }

    private void Awake() {
        // Subscribes in Awake, before Start, so event markers from the first text already reach
        // OnEvent.
        textAnimatorPlayer.textAnimator.onEvent += OnEvent;
    }

    private void OnEvent(string message) {
        // Markers bg0–bg3 select textColors[0] to [3]; any other message is ignored.
        switch (message) {
            case "bg0":
                shownText.color = textColors[0];
                break;
            case "bg1":
                shownText.color = textColors[1];
                break;
            case "bg2":
                shownText.color = textColors[2];
                break;
            case "bg3":
                shownText.color = textColors[3];
                break;
        }
    }
}
