// Stand-in for the cloud save service's component CloudSave (the service is not rebuilt): keeps the uploaded save
// (the save object's ToBase64String) and its level in the folder CloudSave under Application.persistentDataPath.
// The local metadata is the level this device last uploaded.
using System.IO;
using UnityEngine;

public class CloudSave : MonoBehaviour
{
    private static string Folder => Path.Combine(Application.persistentDataPath, "CloudSave");
    private static string SavePath => Path.Combine(Folder, "save.txt");
    private static string LevelPath => Path.Combine(Folder, "level.txt");
    private static string LocalPath => Path.Combine(Folder, "local.txt");

    /// <summary>The uploaded save as base64 (SaveObject.FromBase64String reads it), or null.</summary>
    public string StoredSave => File.Exists(SavePath) ? File.ReadAllText(SavePath) : null;

    /// <summary>The uploaded save's level, or -1 when nothing was uploaded.</summary>
    public int StoredLevel => File.Exists(LevelPath) ? int.Parse(File.ReadAllText(LevelPath)) : -1;

    public void Upload(object save, int level, bool solvingConflict) { Store("Upload", save, level, solvingConflict); }

    public void UploadLocalData(object save, int level, bool solvingConflict) { Store("UploadLocalData", save, level, solvingConflict); }

    /// <summary>Forgets the cloud copy and the local metadata (a new user id has no cloud save).</summary>
    public void Reset()
    {
        if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        Debug.Log("[CloudSave] reset");
    }

    public void ResetLocalMetadata()
    {
        if (File.Exists(LocalPath)) File.Delete(LocalPath);
    }

    private static void Store(string call, object save, int level, bool solvingConflict)
    {
        string data = (string)save.GetType().GetMethod("ToBase64String", System.Type.EmptyTypes).Invoke(save, null);
        Directory.CreateDirectory(Folder);
        File.WriteAllText(SavePath, data);
        File.WriteAllText(LevelPath, level.ToString());
        File.WriteAllText(LocalPath, level.ToString());
        Debug.Log("[CloudSave] " + call + " level " + level + (solvingConflict ? " (solving conflict)" : ""));
    }
}
