// Stand-in for the "Reporter" log viewer that ReporterGUI draws: a plain replacement written from its
// caller. It collects the log through Application.logMessageReceived; OnGUIDraw writes the entries
// it has not shown yet to the console.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Reporter : MonoBehaviour
{
    private List<string> entries = new List<string>();
    private int shown;

    private void OnEnable() => Application.logMessageReceived += Collect;
    private void OnDisable() => Application.logMessageReceived -= Collect;
    private void Collect(string condition, string stackTrace, LogType type) => entries.Add($"[{type}] {condition}");

    public void OnGUIDraw()
    {
        for (; shown < entries.Count; shown++) Console.WriteLine(entries[shown]);
    }
}
