// Stand-in for the host services and plug-ins the scripts call: Unity Ads (never ready), Unity
// Analytics and the Tune SDK (they log what they get), RemoteSettings (read from the setting
// GAME_REMOTE_SETTINGS, e.g. "Version=3;foo=bar"; a missing key gives the default) and the
// anti-cheat ObscuredInt (holds its value under a changing key), and the Social sign-in, which
// always fails.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    /// <summary>
    /// The classes share no state and need no call order. Each answers from a fixed value, the
    /// process environment or a log line, and the sign-in result is handed to Engine.RunNextFrame
    /// rather than passed to the callback in place.
    /// </summary>
    public enum ShowResult { Failed, Skipped, Finished }

    public static class Advertisement
    {
        public static bool IsReady() { return false; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId)
        {
            Debug.Log("Analytics: SetUserId " + userId);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
        {
            Debug.Log("Analytics: Transaction " + productId + " " + amount + " " + currency);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine
{
    public static class RemoteSettings
    {
        private static Dictionary<string, string> Values()
        {
            var values = new Dictionary<string, string>();
            // The setting is parsed again on every call, so a changed variable takes effect at
            // once, whereas Unity's RemoteSettings changes its values only when a fetch from its
            // server completes.
            foreach (string entry in (Environment.GetEnvironmentVariable("GAME_REMOTE_SETTINGS") ?? "").Split(';'))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0) values[entry.Substring(0, eq).Trim()] = entry.Substring(eq + 1).Trim();
            }
            return values;
        }

        public static int GetInt(string key, int defaultValue)
        {
            return Values().TryGetValue(key, out string s) && int.TryParse(s, out int v) ? v : defaultValue;
        }
    }
}

namespace TuneSDK
{
    public struct TuneEvent
    {
        public string name;
        public int? level;
        public string attribute1;
        public string attribute2;
        public string attribute3;

        public TuneEvent(string name) : this() { this.name = name; }

        public override string ToString()
        {
            string text = name;
            if (level.HasValue) text += ", level=" + level;
            foreach (string a in new[] { attribute1, attribute2, attribute3 }) if (a != null) text += ", " + a;
            return text;
        }
    }

    public static class Tune
    {
        private static void Log(string text) { UnityEngine.Debug.Log("Tune: " + text); }

        public static void Init(string advertiserId, string conversionKey, string packageName, bool collectDeviceId)
        {
            Log("Init " + advertiserId + " " + packageName);
        }

        public static void AutomateIapEventMeasurement(bool automate) { Log("AutomateIapEventMeasurement " + automate); }
        public static void MeasureSession() { Log("MeasureSession"); }
        public static void SetUserId(string userId) { Log("SetUserId " + userId); }
        public static void MeasureEvent(string eventName) { Log("MeasureEvent " + eventName); }
        public static void MeasureEvent(TuneEvent tuneEvent) { Log("MeasureEvent " + tuneEvent); }
    }
}

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        private int currentCryptoKey;
        private int hiddenValue;

        private ObscuredInt(int value)
        {
            currentCryptoKey = Random.Shared.Next();
            hiddenValue = value ^ currentCryptoKey;
        }

        private int Value { get { return hiddenValue ^ currentCryptoKey; } }

        public void RandomizeCryptoKey()
        {
            int value = Value;
            currentCryptoKey = Random.Shared.Next();
            hiddenValue = value ^ currentCryptoKey;
        }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.Value; }

        public bool Equals(ObscuredInt other) { return Value == other.Value; }
        public override bool Equals(object obj) { return obj is ObscuredInt o && Equals(o); }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private sealed class LocalUser : SocialPlatforms.ILocalUser
        {
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                Debug.Log("Social: sign-in is not available");
                Engine.RunNextFrame(() => callback(false));
            }
        }

        public static SocialPlatforms.ILocalUser localUser { get; } = new LocalUser();
    }
}
