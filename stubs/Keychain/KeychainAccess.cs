// Stand-in for the native keychain plugin KeychainAccess (the device keychain is not rebuilt): keeps its one string
// in a file under Application.persistentDataPath.
using System.IO;
using UnityEngine;

public static class KeychainAccess
{
    private static string FilePath => Path.Combine(Application.persistentDataPath, "keychain.txt");

    public static string GetKeychainString()
    {
        return File.Exists(FilePath) ? File.ReadAllText(FilePath) : null;
    }

    public static void SaveKeychainString(string value)
    {
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllText(FilePath, value ?? "");
    }
}
