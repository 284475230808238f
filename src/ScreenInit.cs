/*
 * Forces a 540 by 960 windowed resolution once when the scene starts.
 */
using UnityEngine;

public class ScreenInit : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        Screen.SetResolution(540,960,false);
    }
}
