/*
 * Runs a room that is won by standing on a pressure plate until a charge fills. Start sizes the
 * charge from the level, the progression and the room type. StartGame plays the intro, points the
 * target indicator at this object and starts RoomIenum. RoomIenum charges the bar while the plate
 * is pressed and spawns enemies on a countdown that also runs faster while the plate is pressed.
 * When the charge is full, it finishes the plate, hides the bar and clears the room once no
 * enemies are alive.
 */
using UnityEngine;
using UnityEngine.UI;

public class GM_KingOfTheHill : MonoBehaviour
{
    [SerializeField]
    private Animator controlsAnim;
    private Animator myAnim;

    public float maxCharge;
    public float currentCharge;

    [SerializeField]
    private GameObject powerBar;
    public Slider powerBarHandle;
    private float barValueHolder;

    private AudioSource audioSource;
    public AudioClip newWaveSound;
    public AudioClip completeSound;

    public PressurePlate plate;

    void Start()
    {
        // The charge grows by 1 per second on the plate, so this value is the seconds needed.
        // Example: level 1 with progression 0.5 gives 9 * 1.5 = 13.5, or 21.6 in the flagged room.
        maxCharge = (8 + GameManager.instance.runSettings.levelNumber) * (GameManager.instance.GetDungeonProgression() + 1);

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1)//We are in the proper room
        {
            maxCharge *= 1.6f;
        }

        myAnim = GetComponent<Animator>();
        audioSource = GetComponent<AudioSource>();
        powerBarHandle.maxValue = maxCharge;
        powerBarHandle.value = 0;

        if (controlsAnim == null) { controlsAnim = GameObject.Find("Controls").GetComponent<Animator>(); }
        if (powerBar == null) { powerBar = GameObject.Find("ProgressBar"); }
    }

    public void StartGame()
    {
        StopCoroutine("StartGameInum");
        StartCoroutine("StartGameInum");
    }

    private System.Collections.IEnumerator StartGameInum()
    {
        audioSource.PlayOneShot(newWaveSound);
        yield return new WaitForSeconds(0.5f);

        controlsAnim.SetInteger("ActionNum", 1);
        FindObjectOfType<PlayerAttack>().canMove = true;

        GameManager.instance.SetTargetIndicator(transform.position, transform);

        powerBar.GetComponent<Animator>().SetInteger("ActionNum", 1);

        barValueHolder = maxCharge;

        StopCoroutine("RoomIenum");
        StartCoroutine("RoomIenum");
    }

    private System.Collections.IEnumerator RoomIenum()
    {

        // The first spawn comes after 2 units and later ones after 12. Pressing the plate
        // multiplies the drain by 9, so at step 1 a spawn takes 12 s off the plate and about 1.3 s
        // on it.
        float timer = 2;
        float timerStep = 1;

        if (GameManager.instance.GetCurrentRoomArray()[4] == 1) //we are it the proper room
        {
            timerStep = 1.3f;
        }

        // The charge is checked only when the timer runs out, so one more enemy spawns after the
        // bar fills.
        while (currentCharge < maxCharge)
        {
            while (timer > 0)
            {
                yield return new WaitForEndOfFrame();

                if (plate.isPressed)
                {
                    timer -= timerStep * 9 * Time.deltaTime;
                    currentCharge += 1 * Time.deltaTime;
                    powerBarHandle.value = currentCharge;
                }
                else
                {
                    timer -= timerStep * Time.deltaTime;
                }
            }

            timer = 12;
            GameManager.instance.SpawnRandomEnemy(GameManager.instance.GetRandomWalkableSMALL());
        }


        //Finished
        plate.isTwoWaySwitch = false;     //dissables the two way function so finishes the animation
        CreateRipple();

        plate.GetComponent<Animator>().Play("KingOfTheHillFinish");

        powerBar.GetComponent<Animator>().SetInteger("ActionNum", 0);

        while (GameManager.instance.enemyListAlive.Count > 0)
        {
            yield return new WaitForEndOfFrame();
        }

        FindObjectOfType<Stairs>().RoomCleared();
    }

    public void CreateRipple()
    {
        RipplePostProcessor screenHandler = FindObjectOfType<RipplePostProcessor>();

        screenHandler.RippleEffect(plate.transform.position, 50, 0.85f);
    }
}
