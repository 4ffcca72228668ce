using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Stubs;

namespace Windows.Storage;

/// <summary>
/// Stand-in for Windows' ApplicationData, which runs on Windows alone. LocalFolder is LocalState in
/// the package's folder; LocalSettings come from Settings/LocalSettings.txt there, one Name=Value a
/// line, with true and false read as bool and anything else as a string.
/// </summary>
public class ApplicationData
{
    internal ApplicationData(string folder)
    {
        LocalFolder = new StorageFolder(Path.Combine(folder, "LocalState"));
        string settingsFile = Path.Combine(folder, "Settings", "LocalSettings.txt");
        IEnumerable<string[]> settings = File.Exists(settingsFile)
            ? File.ReadAllLines(settingsFile).Select(line => line.Split(new[] { '=' }, 2)).Where(pair => pair.Length == 2)
            : Enumerable.Empty<string[]>();
        LocalSettings = new ApplicationDataContainer(settings.ToDictionary(
            pair => pair[0],
            pair => bool.TryParse(pair[1], out bool flag) ? flag : (object)pair[1]));
    }

    /// <summary>
    /// The data of the package that this process runs as; throws when it runs as none.
    /// </summary>
    public static ApplicationData Current => new ApplicationData(PackageFolders.Current);

    public StorageFolder LocalFolder { get; }

    public ApplicationDataContainer LocalSettings { get; }
}

public class StorageFolder
{
    internal StorageFolder(string path) => Path = path;

    public string Path { get; }
}

public class ApplicationDataContainer
{
    internal ApplicationDataContainer(IDictionary<string, object> values) => Values = values;

    public IDictionary<string, object> Values { get; }
}
