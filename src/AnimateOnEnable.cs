using UnityEngine;

public class AnimateOnEnable : MonoBehaviour
{
    Vector3 startScale;


    private bool firstEnable = true;

    private float durationHolder;

    public bool onlyOnXAxis;

    private void Update()
    {
        if(durationHolder > 0)
        {
            // Each frame covers half the remaining gap to the captured scale, so the growth slows
            // near the end and depends on frame rate, not on the half second.
            transform.localScale = Vector3.Lerp(transform.localScale, startScale, 0.5f);
            durationHolder -= Time.deltaTime;
        }
        else if (durationHolder > -100)
        {
            // Snaps to the exact scale once the timer runs out; -1000 then keeps this branch from
            // running again until the next enable.
            transform.localScale = startScale;
            durationHolder = -1000;
        }
    }

    private void OnEnable()
    {
        //Stores the start size of the object
        if(firstEnable)
        {
            // Captured only once so a re-enable mid-animation doesn't store a shrunken scale.
            startScale = transform.localScale;
            firstEnable = false;
        }

        //Gets a vector for the starting size
        Vector3 startingSize = Vector3.zero;
        //Has the option to ONLY scale on the x axis
        if(onlyOnXAxis)
        {
            //Moves it back up on the y axis to make it seem lik eit is exploding
            startingSize += Vector3.up * startScale.y;
        }

        transform.localScale = startingSize;

        durationHolder = 0.5f;
    }
}
