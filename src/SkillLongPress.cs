/*
 * Shows a skill description while the button is held for at least 0.5 s and hides it on release. A
 * press resets a timer that Update advances, and a coroutine polls that timer each frame until the
 * button is released.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillLongPress : MonoBehaviour
{
    private GameObject desc;

    private bool isUp;
    private float time;

    void Awake()
    {
        desc = transform.Find("desc").gameObject;
        EventTriggerListener.Get(gameObject).onDown += OnClickDown;
        EventTriggerListener.Get(gameObject).onUp += OnClickUp;
        // -1 marks that no press is in progress and stops Update from counting.
        time = -1;
    }

    void OnClickDown(GameObject go)
    {
        isUp = false;
        time = 0;
        StartCoroutine(grow());
    }

    void OnClickUp(GameObject go)
    {
        isUp = true;
        time = -1;
        desc.SetActive(false);
    }

    private void Update()
    {
        if (time != -1)
        {
            time += Time.deltaTime;
        }
    }

    /// <summary>
    /// Ends on the first frame after release; desc is shown once time reaches 0.5 s.
    /// </summary>
    private IEnumerator grow()
    {
        while (true)
        {
            if (isUp)
            {
                break;
            }
            if (time >= 0.5f)
            {
                desc.SetActive(true);
            }
            yield return null;
        }
    }
}
