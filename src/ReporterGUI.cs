/*
 * Forwards each OnGUI pass to the Reporter component on this same GameObject.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour {
	void Awake () {
		this.reporter = gameObject.GetComponent<Reporter> ();
	}
    void OnGUI()
    {
        this.reporter.OnGUIDraw();
    }

	private Reporter reporter;
}
