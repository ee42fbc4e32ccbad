/*
 * Loads named text, preferring a .txt file in the persistent data folder and falling back to a
 * bundled TextAsset resource.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class TextResourcesUtils
{
    private static string CopyString(string value)
    {
        return (string.Copy(value));
    }

    public static string LoadStringResource(string name)
    {
        const string EXTENSION = ".txt";

        // An existing file here overrides the bundled resource of the same name.
        string overridenFilePath = Path.Combine(Application.persistentDataPath, name + EXTENSION);

        if (File.Exists(overridenFilePath))
        {
            return File.ReadAllText(overridenFilePath);
        }
        else
        {
            TextAsset asset = (TextAsset)Resources.Load(name, typeof(TextAsset));
            // A missing resource yields an empty string. Otherwise the text is copied before the
            // asset is unloaded on the next line.
            string result = asset == null ? string.Empty : CopyString(asset.text);
            Resources.UnloadAsset(asset);
            return result;
        }
    }

    public static string StripIllegalBytes(string source)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(source);
        return Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3);
    }
}
