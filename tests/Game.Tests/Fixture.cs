// Test helpers: a fresh start of the game in the player on an empty data folder, with the analytics
// events caught by a local listener.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    static HttpListener listener;
    public static readonly List<string> events = new List<string>();
    public static string dataDir;
    /// <summary>The exceptions that the game's scripts threw (the engine logs and goes on, as Unity does).</summary>
    public static readonly List<string> exceptions = new List<string>();
    public static StringWriter output;

    /// <summary>Points analytics at a listener of our own, once.</summary>
    static void Listen()
    {
        if (listener != null) return;
        for (int port = 7400; listener == null; port++)
        {
            var l = new HttpListener();
            l.Prefixes.Add($"http://127.0.0.1:{port}/");
            try { l.Start(); listener = l; Environment.SetEnvironmentVariable("ANALYTICS_URL", $"http://127.0.0.1:{port}/bury"); }
            catch (HttpListenerException) { }
        }
        new System.Threading.Thread(() =>
        {
            while (true)
            {
                var c = listener.GetContext();
                using (var r = new StreamReader(c.Request.InputStream, Encoding.UTF8)) lock (events) events.Add(r.ReadToEnd());
                var answer = Encoding.UTF8.GetBytes("{\"code\":0}");
                c.Response.OutputStream.Write(answer, 0, answer.Length);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>Steps frames until done holds, at most the given number.</summary>
    public static void FramesUntil(Host host, Func<bool> done, int most)
    {
        for (int i = 0; i < most && !done(); i++) host.Execute("frames 1");
    }

    /// <summary>Forgets the game's in-memory state, as a new process would.</summary>
    public static void Forget()
    {
        typeof(DataMgr).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(MySoundManager).GetField("m_Insatnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(StaticDataMgr).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        ((System.Collections.IDictionary)typeof(EventCenter).GetField("m_EventTable", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    /// <summary>A new data folder (or the given one, kept) and a start of the player.</summary>
    public static Host Start(string keepDir = null, Action beforeStart = null)
    {
        Listen();
        dataDir = keepDir ?? Directory.CreateTempSubdirectory("game").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
        Forget();
        beforeStart?.Invoke();
        lock (events) events.Clear();
        output = new StringWriter();
        exceptions.Clear();
        Debug.sink = (type, message) => { if (type == LogType.Exception) exceptions.Add(message); };
        var host = new Host(output);
        host.Start();
        return host;
    }

    /// <summary>A start on a save of this device (changed as given) that runs on into the level scene.</summary>
    public static Host StartLevel(Action<DataMgr> change, int seed = 1)
    {
        var dir = WriteSave(d => { d.isAgree = true; change(d); });
        UnityEngine.Random.InitState(seed);
        var host = Start(dir);
        host.Execute("wait 4");
        Assert.Equal("level1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return host;
    }

    public static string SaveFile => Path.Combine(dataDir, "kingSaver.dat");

    /// <summary>Writes a save of the given DataMgr as this device would, before a start.</summary>
    public static string WriteSave(Action<DataMgr> change)
    {
        var dir = Directory.CreateTempSubdirectory("game").FullName;
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        Forget();
        var main = new Main();
        typeof(Main).GetField("dataMgr", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, DataMgr.instance);
        typeof(Main).GetField("tableDataMgr", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(main, TableDataMgr.Ins);
        main.checkDataMgr();
        DataMgr.instance.isNew = false;
        change(DataMgr.instance);
        GameDataManager.instance.Save();
        return dir;
    }

    public static string Events { get { lock (events) return string.Join("\n", events); } }

    public static string Tree(this Host host, string path)
    {
        output.GetStringBuilder().Clear();
        host.Execute("tree " + path);
        return output.ToString();
    }
}
