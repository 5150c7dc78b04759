/*
 * Sets the mixer's MusicVol parameter from a slider, converting linear values to decibels.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SetVolume : MonoBehaviour
{
    public AudioMixer mixer; 

    public void SetLevel(float sliderValue)
    {
        // Example: 1 gives 0 dB and 0.1 gives -20 dB.
        mixer.SetFloat("MusicVol", Mathf.Log10(sliderValue) * 20);
    }
}
