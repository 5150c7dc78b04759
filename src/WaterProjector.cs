/*
 * Animates a projector by swapping its _ShadowTex through frames, calling NextFrame every 1/fps
 * seconds and wrapping the index back to the first frame.
 */
using UnityEngine;

public class WaterProjector : MonoBehaviour
{

    public Projector projector;
    public Texture2D[] frames;
    public float fps = 30.0f;
    private int frameIndex;

    // Use this for initialization
    void Start()
    {
        NextFrame();
        InvokeRepeating("NextFrame", 1 / fps, 1 / fps);
    }

    void NextFrame()
    {
        projector.material.SetTexture("_ShadowTex", frames[frameIndex]);
        frameIndex = (frameIndex + 1) % frames.Length;
    }
}
