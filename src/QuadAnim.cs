/*
 * Steps a renderer's texture through a list at fps frames per second, looping or deactivating the
 * object after the last frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class QuadAnim : MonoBehaviour
{
    public float fps = 30;
    public List<Texture2D> textures;
    public bool repeat;
    public Renderer quadRenderer;

    private float passedTime;

    void Update()
    {

        passedTime += Time.deltaTime;
        // For example, at fps 30 with 10 textures, at 0.34 s the frame is 10, past the end, so
        // time and frame restart at 0.
        var frame = Mathf.FloorToInt(passedTime * fps);
        if (frame >= textures.Count)
        {
            if (!repeat)
            {
                gameObject.SetActive(false);
            }
            passedTime = 0;
            frame = 0;
        }
        gameObject.GetComponent<Renderer>().material.mainTexture = textures[frame];
    }
}
