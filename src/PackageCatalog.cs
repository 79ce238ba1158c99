using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Class PackageCatalog, the reader of a versions.cfg file. Each non-blank line is a version,
/// optionally followed by whitespace and the path of one file that this version changed.
/// </summary>
public sealed class PackageCatalog
{
    #region Fields

    /// <summary>
    /// The entries, in file order: the version and the changed file, or null when the line names none.
    /// </summary>
    private readonly List<KeyValuePair<Version, string>> Entries = new List<KeyValuePair<Version, string>>();

    #endregion
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageCatalog"/> class.
    /// </summary>
    /// <param name="path">The catalog file; a missing file reads as an empty catalog.</param>
    public PackageCatalog(string path)
    {
        if (!File.Exists(path))
        {
            return;
        }

        foreach (string line in File.ReadAllLines(path))
        {
            string[] parts = line.Trim().Split(new[] { ' ', '\t' }, 2);
            if (parts[0].Length > 0)
            {
                Entries.Add(new KeyValuePair<Version, string>(Version.Parse(parts[0]), parts.Length > 1 ? parts[1].Trim() : null));
            }
        }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Gets the program's folder on the content server.
    /// </summary>
    public static string GetDisplayName() => "SELSALIO-Easy-Guide2";

    /// <summary>
    /// Gets the content line of this build.
    /// </summary>
    public static string GetVersion() => "v2";

    /// <summary>
    /// Gets the highest version listed, or 0.0 for an empty catalog.
    /// </summary>
    public Version GetLatestVersion() => Entries.Select(entry => entry.Key).DefaultIfEmpty(new Version(0, 0)).Max();

    /// <summary>
    /// Collects the files changed by the versions after the given one, in file order.
    /// </summary>
    /// <param name="version">The version already held.</param>
    public List<string> CollectPatchesAfter(Version version) => Entries
        .Where(entry => entry.Key > version && entry.Value != null).Select(entry => entry.Value).ToList();

    /// <summary>
    /// Determines whether this catalog lists the local catalog's latest version, so that its later
    /// patches apply on top of the local content.
    /// </summary>
    /// <param name="local">The local catalog.</param>
    public bool HasApplicableUpdate(PackageCatalog local)
    {
        Version latest = local.GetLatestVersion();
        return Entries.Any(entry => entry.Key == latest);
    }

    #endregion
}
