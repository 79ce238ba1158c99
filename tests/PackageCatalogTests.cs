/*
 * Each test writes catalog lines into a temporary folder through Write, which reads the file back
 * as a PackageCatalog. xUnit makes a new instance for every test and then calls Dispose, which
 * deletes that folder.
 */
using System;
using System.IO;
using Xunit;

/// <summary>
/// The rules of the versions.cfg reader that the content update rests on.
/// </summary>
public sealed class PackageCatalogTests : IDisposable
{
    private readonly string Folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(Folder, true);

    private PackageCatalog Write(string name, params string[] lines)
    {
        string path = Path.Combine(Folder, name);
        File.WriteAllLines(path, lines);
        return new PackageCatalog(path);
    }

    [Fact]
    public void VersionsAreComparedAsVersions()
    {
        // Version compares part by part as numbers, so 10 beats 9 in the minor part.
        var catalog = Write("versions.cfg", "1.9.0", "1.10.0 /Monitor/en/index.html", "1.2.0");

        Assert.Equal(new Version(1, 10, 0), catalog.GetLatestVersion());
    }

    [Fact]
    public void PatchesAfterAVersionComeInFileOrder()
    {
        var catalog = Write("versions.cfg",
            "1.0.0 /Monitor/en/index.html",
            "",
            "1.3.0\t/Monitor/default/index.html",
            "1.1.0",
            "1.2.0   /versions.cfg");

        // After 1.0.0 come 1.3.0, 1.1.0 and 1.2.0, and 1.1.0 names no file. That leaves 1.3.0's
        // file, then 1.2.0's, in file order. A tab and several spaces both work as the separator,
        // and the blank line is skipped.
        Assert.Equal(new[] { "/Monitor/default/index.html", "/versions.cfg" }, catalog.CollectPatchesAfter(new Version(1, 0, 0)));
        Assert.Empty(catalog.CollectPatchesAfter(new Version(1, 3, 0)));
    }

    [Fact]
    public void AnUpdateAppliesOnlyWhenItListsTheLocalLatestVersion()
    {
        var remote = Write("remote.cfg", "1.0.0", "1.1.0 /a.cfg", "1.2.0 /b.cfg");

        // The local latest is 1.1.0, which the remote lists. 1.0.5 is not listed, and a missing
        // local file gives 0.0, which is not listed either.
        Assert.True(remote.HasApplicableUpdate(Write("local.cfg", "1.0.0", "1.1.0")));
        Assert.False(remote.HasApplicableUpdate(Write("other.cfg", "1.0.5")));
        Assert.False(remote.HasApplicableUpdate(new PackageCatalog(Path.Combine(Folder, "none.cfg"))));
    }

    [Fact]
    public void AMissingFileReadsAsAnEmptyCatalog()
    {
        var catalog = new PackageCatalog(Path.Combine(Folder, "missing.cfg"));

        Assert.Equal(new Version(0, 0), catalog.GetLatestVersion());
        Assert.Empty(catalog.CollectPatchesAfter(new Version(0, 0)));
    }
}
