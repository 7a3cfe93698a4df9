using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes log.txt and the Images folder under Application.persistentDataPath. Callable from
/// worker threads.
/// </summary>
public class Logger
{
    private readonly object fileLock = new object();

    public void LogToFile(string message)
    {
        lock (fileLock)
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.AppendAllText(Path.Combine(Application.persistentDataPath, "log.txt"), message + Environment.NewLine);
        }
    }

    public void LogToFileWithTimeStamp(string message)
    {
        LogToFile($"[{DateTime.Now}] {message}");
    }

    public string GetSaveImgInvokeFullPath(string fileName)
    {
        return Path.Combine(Application.persistentDataPath, "Images", fileName);
    }

    public void SaveInvokeImage(byte[] data, string path)
    {
        lock (fileLock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, data);
        }
    }

    public void SaveSucceedImage(byte[] data, string path)
    {
        SaveInvokeImage(data, path);
    }
}
