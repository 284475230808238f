// Log viewer stand-in (not the Reporter asset): keeps the logged lines; while shown, OnGUIDraw writes
// out the lines logged since its last draw.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    public readonly List<string> lines = new List<string>();
    public bool show;
    public Action<string> output = Console.WriteLine;
    int drawn;

    void Awake() => Application.logMessageReceived += Keep;
    void OnDestroy() => Application.logMessageReceived -= Keep;
    void Keep(string condition, string stackTrace, LogType type) => lines.Add(type + ": " + condition);

    public void OnGUIDraw()
    {
        if (!show) return;
        for (; drawn < lines.Count; drawn++) output("[reporter] " + lines[drawn]);
    }
}
