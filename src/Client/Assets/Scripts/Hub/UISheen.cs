/*
 * Plays a repeating sheen across a UI image by sweeping the _SheenOffset property of a
 * per-instance copy of its material, on a schedule that StartSheen sets and StopSheen clears.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UISheen : MonoBehaviour
{
    public float initialSheenDelay = 3f;
    public float sheenIntervalSeconds = 4f;
    public float sheenSpeed = 1.2f;
    public float sheenOffset = 0.5f;

    public Image image;

    /// <summary>
    /// float.MaxValue means no sweep is scheduled. StartSheen only sets a time from that idle
    /// value, so repeated calls don't push a pending sweep back.
    /// </summary>
    private float nextSheenTime;
    
    void Awake()
    {
        nextSheenTime = float.MaxValue;

        image.material = new Material(image.material);
        image.material.SetFloat("_SheenOffset", sheenOffset);
    }

    public void StartSheen(float additionalDelay = 0f)
    {
        if (nextSheenTime == float.MaxValue)
        {
            nextSheenTime = Time.time + initialSheenDelay + additionalDelay;
        }
    }

    private void Update()
    {
        if (Time.time > nextSheenTime)
        {
            StartCoroutine(DoSheen());
            // The interval counts from the start of a sweep; with the defaults, a sweep from -0.5
            // to 0.5 at 1.2 per second takes about 0.83 seconds.
            nextSheenTime = Time.time + sheenIntervalSeconds;
        }
    }

    private IEnumerator DoSheen()
    {
        float currentVal = -sheenOffset;
        while (currentVal < sheenOffset)
        {
            currentVal += sheenSpeed * Time.deltaTime;
            image.material.SetFloat("_SheenOffset", currentVal);
            yield return null;
        }
    }

    /// <summary>
    /// Only clears the schedule; a sweep that is already running still finishes.
    /// </summary>
    public void StopSheen()
    {
        nextSheenTime = float.MaxValue;
    }
    
}
