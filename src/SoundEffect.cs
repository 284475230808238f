/*
 * Plays each clip of myMusicArray once, in order, on the attached AudioSource after isPlaying is
 * set, then resets count and clears isPlaying.
 */
using UnityEngine;

public class SoundEffect : MonoBehaviour
{
    public AudioClip[] myMusicArray;
    public int count;
    public bool isPlaying;
    AudioSource audioOne;

    void Start()
    {
        audioOne = this.gameObject.GetComponent<AudioSource>();
    }

    void Update()
    {
        if (isPlaying && !audioOne.isPlaying)
        {
            if (count < myMusicArray.Length)
            {
                audioOne.clip = myMusicArray[count];
                // With soundOn false the clip is assigned but not played, so the whole sequence
                // runs through silently in consecutive frames.
                if (DataMgr.instance.soundOn) {
                    audioOne.Play();
                }
                count++;
            }
            else
            {
                count = 0;
                isPlaying = false;
            }
        }
    }

}
