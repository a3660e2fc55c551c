/*
 * Tracks the player walking a loop of trigger points and finishes after lapsToSolve complete laps
 * in one direction. Start registers each child PlayerPathPoint with its child index and gathers
 * their SetActive calls into one delegate. The points then report entries through AddPathEntry,
 * which advances, reverses or resets the count. Each counted step restarts a timer that wipes
 * progress after clearDelay seconds. Finish hides the points, plays the solve camera and sound,
 * and fires onFinishEvent.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public class PlayerPathChecker : MonoBehaviour {

    [Header("•Path")]
    [SerializeField]
    private Transform pathGroup;

    [SerializeField]
    private int lapsToSolve = 1;
    [SerializeField]
    private float clearDelay = 4;

    [Header("•Sounds")]
    [SerializeField, FMODUnity.EventRef]
    private string sfx_solve = "";

    [Header("•Camera")]
    [SerializeField]
    private CameraPoint cam_solve;

    [Header("•Events")]
    [SerializeField]
    private UnityEvent onStartEvent;
    [SerializeField]
    private UnityEvent onFinishEvent;
    [SerializeField]
    private UnityEvent onRestoreEvent;

    /// <summary>
    /// pathDoneLenght is signed: positive for steps taken forward, negative for steps taken
    /// backward, and reset to 0 after each full lap.
    /// </summary>
    public int pathSize;
    public int pathDoneLenght;
    public int lapsDone;

    /// <summary>
    /// A value of -1 means no point has been entered yet. From there, index 0 counts as a forward
    /// step and the last index as a backward step; any other index just becomes the starting point.
    /// </summary>
    int m_index = -1;
    bool finished;

    MyDelegate SetPointsActive;
    private delegate void MyDelegate(bool value);

    Coroutine co;

    // PRIVATE

    private enum Dir { none, crescent, decrescent}
    Dir direction;

    IEnumerator Start()
    {
        pathSize=0;
        pathDoneLenght=0;
        lapsDone=0;
        m_index=-1;

        // Point indices are child positions, while pathSize counts only children that carry a
        // PlayerPathPoint; the wraparound checks in AddPathEntry rely on the two matching.
        for (int i = 0; i < pathGroup.childCount; i++) 
        {
            PlayerPathPoint pathPoint = pathGroup.GetChild(i).GetComponent<PlayerPathPoint>();

            if(pathPoint == null)
                continue;

            pathPoint.SetMaster(this, i);

            GameObject tempObj = pathPoint.gameObject;

            // tempObj is a fresh local on each pass, so each lambda captures its own point.
            SetPointsActive += (bool value) => tempObj.SetActive(value);

            pathSize++;
        }

        yield return null;
        yield return null;
        yield return null;

        onStartEvent.Invoke();
    }

    public void AddPathEntry(int _index)
    {
        // _index = checkpoint

        if(_index == m_index || finished)
             return;

        // A forward step is the next index, or 0 when wrapping from the last point; with pathSize
        // 4 and m_index 3, entering 0 counts as forward.
        if( m_index < pathSize-1 ? _index == m_index+1 : _index == 0)
        {
            m_index = _index;

            pathDoneLenght++;

            // Turning around discards the backward progress, and this step becomes the first
            // forward one.
            if(direction == Dir.decrescent)
            {
                pathDoneLenght=1;
                lapsDone = 0;
            }

            direction = Dir.crescent;
            
            CheckPathLenght();

            return;
        }

        // A backward step is the previous index, or the last index when wrapping from 0.
        if(m_index > 0 ? _index == m_index-1 : _index == pathSize-1)
        {
            m_index = _index;

            pathDoneLenght--;

            if(direction == Dir.crescent)
            {
                pathDoneLenght=-1;
                lapsDone = 0;
            }

            direction = Dir.decrescent;
            
            CheckPathLenght();
            
            return;
        }

        // Skipping over points restarts counting from the point just entered.
        ResetCounting();

        m_index = _index;

    }

    private void CheckPathLenght()
    {
        // With pathSize 4, the fourth forward step makes pathDoneLenght 4, which adds a lap and
        // starts the next lap from 0; backward laps subtract instead.
        if( Mathf.Abs(pathDoneLenght) == pathSize)
        {
            lapsDone += (pathDoneLenght >0) ? 1 : -1;
            pathDoneLenght = 0;
        }

        // Laps in either direction solve the path, since the absolute value is compared.
        if(Mathf.Abs(lapsDone) == lapsToSolve)
        {
            Finish();
            return;
        }

        if(co != null)
        {
            StopCoroutine(co);
        }

        // Every counted step restarts the timeout, so progress lasts only while points are reached
        // within clearDelay seconds of each other.
        co = StartCoroutine(ClearCounting());
    }
 
    private void Finish()
    {
        if(co != null)
        {
            StopCoroutine(co);
        }

        if (SetPointsActive != null)
        {
            SetPointsActive(false);
        }

        if(cam_solve != null)
        {
            cam_solve.StartShot();
        }

        FMODUnity.RuntimeManager.PlayOneShot(sfx_solve, transform.position);

        onFinishEvent.Invoke();
        
        // Set last; once it is true, AddPathEntry ignores every entry.
        finished = true;
    }

    private void Restore()
    {
        if (SetPointsActive != null)
        {
            SetPointsActive(true);
        }

        onRestoreEvent.Invoke();

        finished = false;

        ResetCounting();
    }

    private void ResetCounting()
    {
        direction = Dir.none;

        pathDoneLenght = 0;
        lapsDone = 0;
        m_index = -1;
    }

    IEnumerator ClearCounting()
    {
        yield return new WaitForSeconds(clearDelay);
        ResetCounting();
    }

}
