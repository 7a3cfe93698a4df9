using System;
using System.IO;
using System.Linq;
using MrGrpcStreamView;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's scene and the overlay's instance are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh scene built as the start builds it, driven by the start's commands.</summary>
public abstract class SceneTest : IDisposable
{
    protected readonly StringWriter output = new StringWriter();
    protected readonly string dataPath = Directory.CreateTempSubdirectory().FullName;
    protected GrpcStreamView view;

    protected SceneTest()
    {
        Application.persistentDataPath = dataPath;
        Host.Out = output;
        StartScene();
    }

    protected void StartScene()
    {
        view = Host.Build();
        Engine.Frame();
    }

    protected void UnloadScene()
    {
        foreach (GameObject root in Engine.Roots)
        {
            UnityEngine.Object.Destroy(root);
        }
        Engine.Frame();
    }

    public virtual void Dispose()
    {
        UnloadScene();
    }

    /// <summary>Runs each command as the start does, then its wait or one frame.</summary>
    protected static void Do(params string[] lines)
    {
        foreach (string line in lines)
        {
            Engine.Run(Math.Max(Host.Execute(line), 0));
        }
    }

    protected static bool Until(Func<bool> condition, double seconds = 10)
    {
        double end = Engine.Now + seconds;
        while (!condition())
        {
            if (Engine.Now > end)
            {
                return false;
            }
            Engine.Run(0.02);
        }
        return true;
    }

    protected string[] Callbacks()
    {
        return output.ToString().Split('\n').Where(l => l.Contains(" callback: ")).Select(l => l.Trim()).ToArray();
    }

    /// <summary>The text of the named child, or of that child's label.</summary>
    protected static string TextOf(GameObject parent, string child)
    {
        Transform found = Enumerable.Range(0, parent.transform.childCount).Select(parent.transform.GetChild).First(t => t.gameObject.name == child);
        return (found.GetComponent<TMP_Text>() ?? found.GetChild(0).GetComponent<TMP_Text>()).text;
    }
}
