using UnityEngine;
using System.Collections;

public class Dialog : MonoBehaviour {

    Vector3 defaultPosition;

    /// <summary>
    /// OnEnable runs each time the dialog is activated, so every show replays the slide.
    /// StopAllCoroutines prevents two slides from running at once.
    /// </summary>
    void OnEnable()
    {
        StopAllCoroutines();
        StartCoroutine(SlideIn());
    }

    IEnumerator SlideIn()
    {
        float t = 0f;
        Vector3 center = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
        Vector3 origin = new Vector3(0, Screen.height, 0) + center;
        while (t < 1)
        {
            t = Mathf.Clamp01(t + Time.deltaTime*2);
            // Smootherstep 6t^5 - 15t^4 + 10t^3. The slide takes about 0.5 s from one screen
            // height above the center.
            float eased = t * t * t * (t * (6f * t - 15f) + 10f);
            transform.position = (1-eased)*origin + eased*center;
            yield return 0;
        }
    }
}
