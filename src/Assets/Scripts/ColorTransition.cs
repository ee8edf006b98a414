/*
 * Cycles a SpriteRenderer's tint. Every 10 real-time seconds a coroutine picks one of ten colours
 * at random and resets t, and Update blends from the previous target to the new one over about two
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class ColorTransition : MonoBehaviour
{
    SpriteRenderer sr;
    float transitionDuration = 2;
    Color startColor, endColor;
    Color[] colors;
    float t;
    // Use this for initialization
    void Start()
    {
        colors = new Color[10];
        colors[0] = Color.white;
        colors[1] = Color.yellow;
        colors[2] = Color.red;
        colors[3] = new Color(149f/255f, 187f/255f, 255f/255f, 255f/255f);
        colors[4] = new Color(155f/255f, 155f/255f, 0f/255f, 255f/255f);
        colors[5] = Color.cyan;
        colors[6] = Color.gray;
        colors[7] = new Color(244f/255f, 164f/255f, 96f/255f, 255f/255f);
        colors[8] = new Color(73f/255f, 49f/255f, 28f/255f, 255f/255f);
        colors[9] = new Color(182f/255f, 172f/255f, 164f/255f, 255f/255f);

        sr = GetComponent<SpriteRenderer>();
        startColor = Color.white;
        endColor = Color.white;
        // Both colours start white, so nothing visibly changes until the first 10-second wait
        // ends.
        StartCoroutine(ChangeColors(10,colors[UnityEngine.Random.Range(0,10)]));
    }

    IEnumerator ChangeColors(float delay, Color c1)
    {
        yield return new WaitForSecondsRealtime(delay);
        startColor = endColor;
        endColor = c1;
        t = 0;
        // Each run starts the next one before it ends, so one chained wait is pending at a time.
        StartCoroutine(ChangeColors(delay, colors[UnityEngine.Random.Range(0, 10)]));
    }

    // Update is called once per frame
    void Update()
    {
        if (t > 1)
        {
            return;
        }
        sr.color = Color.Lerp(startColor, endColor, t);
        if (t < 1)
        {
            // Dividing by transitionDuration makes t reach 1 after 2 seconds; at 60 fps it rises
            // about 0.0083 per frame.
            t += Time.deltaTime / transitionDuration;
        }
    }
}
