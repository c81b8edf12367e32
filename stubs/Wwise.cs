// Stand-in for the Wwise sound engine (AkSoundEngine, global namespace). It plays nothing: each call
// is printed and kept where the host can read it.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class AkSoundEngine
{
    public static readonly Dictionary<string, float> rtpcValues = new Dictionary<string, float>();
    public static readonly List<(string eventName, GameObject gameObject)> postedEvents = new List<(string, GameObject)>();

    public static void SetRTPCValue(string name, float value)
    {
        rtpcValues[name] = value;
        Console.WriteLine("[Wwise] RTPC " + name + " = " + value.ToString(CultureInfo.InvariantCulture));
    }

    public static uint PostEvent(string eventName, GameObject gameObject)
    {
        postedEvents.Add((eventName, gameObject));
        Console.WriteLine("[Wwise] PostEvent " + eventName + " on " + gameObject.name);
        return (uint)postedEvents.Count;
    }
}
