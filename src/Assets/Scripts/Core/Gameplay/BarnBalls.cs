/*
 * Hands out a fixed column of grabbable balls one at a time and keeps the player enclosed while
 * they are used. Start builds the column under a child folder. StartGivingBalls runs the GiveBall
 * coroutine, which raises the column one unit per ball, makes the top ball grabbable and waits for
 * OnGrabbed before offering the next. The first grab raises the invisible wall and turns the fence
 * through SetPlayerLocked. After the last ball's throw callback the player is released and
 * onOutOfBalls fires, and ResetBalls stops the sequence and rebuilds the column.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;
public class BarnBalls : MonoBehaviour
{
    //Objects and Components
    [SerializeField] private GameObject ballPrefab;
    [SerializeField] private Text ballsCounter;

    [SerializeField] private int ballsAmount = 15;
    [SerializeField] private GameObject invisibleWall;
    [SerializeField] private GameObject fence;

    //Balls
    List<GrabbableObject> balls = new List<GrabbableObject>();

    //Holder
    Transform ballsFolder;

    //Management
    int index;
    bool giveNextBall;
    GrabbableObject availableBall;
    Coroutine co;
    bool playerLocked;
    bool canFinish;

    //Sound
    [SerializeField][EventRef] string sfxMech = "";

    #region Events
    public System.Action onFirstBallGrab;
    public System.Action onOutOfBalls;
    #endregion

    void Start()
    {
        // Copies made from the inactive prefab start inactive too, which is why each copy is
        // activated explicitly in the loop.
        ballPrefab.SetActive(false);

        ballsFolder = new GameObject("Folder").transform;
        ballsFolder.SetParent(transform);
        ballsFolder.localPosition = Vector3.zero;
        for(int i = 0; i < ballsAmount; ++i)
        {
            var g = GameObject.Instantiate(ballPrefab, ballsFolder).GetComponent<GrabbableObject>();
            // Ball i sits i units below the folder, so ball 0 is on top. With the folder then
            // moved one unit down, ball 0 starts at local y -1, and each raise in GiveBall lifts
            // the next ball to y 0: after the first raise the folder is at 0 and ball 0 at 0,
            // after the second the folder is at 1 and ball 1 at 0.
            g.transform.localPosition = Vector3.down * i;
            g.SetAvailable(false);
            g.SetKinematic(true);
            g.gameObject.SetActive(true);
            balls.Add(g); 
        }
        ballsFolder.localPosition = Vector3.down;

        invisibleWall.SetActive(false);
    }

    public void StartGivingBalls()
    {
        // Stopping a running sequence first keeps two GiveBall coroutines from advancing index at
        // the same time.
        if(co != null)
            StopCoroutine(co);
        
        co = StartCoroutine(GiveBall());
    }

    public void ResetBalls()
    {
        // Detaches the handler from a ball that was offered but not yet grabbed, so grabbing it
        // later cannot call OnGrabbed.
        if(availableBall != null)
        {
            availableBall.onGrabCallback -= OnGrabbed;
            availableBall = null;
        }
            

        if(co != null)
            StopCoroutine(co);

        ballsFolder.localPosition = Vector3.down;
        for(int i = 0; i < ballsAmount; ++i)
        {
            balls[i].Vanish();
            balls[i].SetKinematic(true);
            balls[i].SetAvailable(false);
            balls[i].transform.localPosition = Vector3.down * i;
            balls[i].transform.localRotation = Quaternion.identity;
            balls[i].gameObject.SetActive(true);
        }

        index = 0;
        // Unlocking removes the wall and turns the fence back even when the sequence was
        // interrupted partway.
        SetPlayerLocked(false);

        ballsCounter.text = "00";
    }
    
    IEnumerator GiveBall()
    {
        // Shows the count before the first raise: with 15 balls and index 0 this is "15", and the
        // "00" format pads single digits, so 7 becomes "07".
        ballsCounter.text = (ballsAmount - index).ToString("00");
        canFinish = false;
        while(index < ballsAmount)
        {
            FMODUnity.RuntimeManager.PlayOneShot(sfxMech, transform.position);

            //ANIMATION
            float t = 0;
            Vector3 pos0 = ballsFolder.localPosition;
            Vector3 pos1 = pos0 + Vector3.up;
            while(t < 1)
            {
                ballsFolder.localPosition = Vector3.Lerp(pos0, pos1, t);
                t += Time.deltaTime / 1f;
                yield return null;
            }
            ballsFolder.localPosition = pos1;

            //Make the next ball available
            availableBall = balls[index++];
            availableBall.onGrabCallback += OnGrabbed;

            // index was incremented when the ball was taken, so index equal to ballsAmount marks
            // the last ball. Assigning with = rather than += replaces any throw handler a ball
            // kept from an earlier run.
            if(index == ballsAmount)
            {
                availableBall.onThrowCallback = OnThrowLastBall;
            }
            else
            {
                availableBall.onThrowCallback = null;
            }
            
            // The loop below resumes only when OnGrabbed sets giveNextBall, so it advances on a
            // grab of the offered ball.
            availableBall.SetAvailable(true);

            //Wait for player to throw the ball
            while(!giveNextBall)
            {
                yield return null;
            }  

            //Reset and wait for the next
            giveNextBall = false;
            yield return new WaitForSeconds(0.5f);
        }

        //Wait for the last one to be thrown
        while(!canFinish)
        {
            // canFinish is set only by OnThrowLastBall, which is attached to the last ball alone.
            yield return null;
        }
        canFinish = false;

        yield return new WaitForSeconds(1f);

        SetPlayerLocked(false);

        if(onOutOfBalls != null)
            onOutOfBalls();
    }

    void OnGrabbed()
    {
        // Only the first grab of a run locks the player, so onFirstBallGrab fires once per run,
        // and again after ResetBalls or a finished run unlocks.
        if(!playerLocked)
            SetPlayerLocked(true);
        giveNextBall = true;
        availableBall.onGrabCallback -= OnGrabbed;
        availableBall = null;
        // index already points past this ball, so the counter shows the balls still left: grabbing
        // the first of 15 gives "14" and grabbing the last gives "00".
        ballsCounter.text = (ballsAmount - index).ToString("00");
    }

    void OnThrowLastBall()
    {
        canFinish = true;
    }

    void SetPlayerLocked(bool value)
    {
        invisibleWall.SetActive(value);
        // The target is an absolute local angle about X: 90 degrees when locking, 0 when
        // unlocking.
        StartCoroutine(MoveFence(value ? 90f : 0f));
        playerLocked = value;

        if(value && onFirstBallGrab != null)
            onFirstBallGrab();
    }


    IEnumerator MoveFence(float rotation)
    {
        float t = 0f;
        // Starting from the current rotation lets a new call continue from wherever the fence is.
        Quaternion q0 = fence.transform.localRotation;
        Quaternion q1 = Quaternion.AngleAxis(rotation, Vector3.right);

        while(t < 1)
        {
            fence.transform.localRotation = Quaternion.Lerp(q0, q1, Mathf.SmoothStep(0f, 1f, t));
            t += Time.deltaTime / 0.6f;
            yield return null;
        }

        // SmoothStep eases the 0.6 second turn, and this final assignment snaps to the exact
        // target because t usually passes 1 on the last frame.
        fence.transform.localRotation = q1;
    }
}
