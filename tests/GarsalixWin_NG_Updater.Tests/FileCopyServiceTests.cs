/*
 * Tests FileCopyService against real temporary folders, using a null logger. xUnit builds a new
 * instance for each test, so the field initializers give every test fresh source and destination
 * folders. Files carry TestSetup's Old or New write times, so the time-based overwrite rule can be
 * exercised.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ObtaTro.Services.IO;
using Xunit;
using static ObtaTro.Tests.TestSetup;

namespace ObtaTro.Tests;

public class FileCopyServiceTests
{
    readonly FileCopyService _fileCopyService = new(NullLogger<FileCopyService>.Instance);
    readonly string _source = TestSetup.NewFolder();
    readonly string _destination = TestSetup.NewFolder();

    [Fact]
    public void CompareCopy_TakesOnlyTheFilesTheCompareFolderHas()
    {
        var compare = TestSetup.NewFolder();
        foreach (var name in new[] { "A.dll", "B.dll", Path.Combine("Sub", "C.dll") })
        {
            // Each source file's text is its own relative name, so the assertions can tell source
            // content from the compare folder's "neu".
            WriteFile(_source, name, name, Old);
        }
        WriteFile(compare, "A.dll", "neu", New);
        WriteFile(compare, Path.Combine("Sub", "C.dll"), "neu", New);

        // Only source files whose relative path also exists in compare are copied, including
        // subfolders. B.dll has no match and is left out.
        _fileCopyService.Copy(_source, _destination, compare);

        Assert.Equal("A.dll", File.ReadAllText(Path.Combine(_destination, "A.dll")));
        Assert.True(File.Exists(Path.Combine(_destination, "Sub", "C.dll")));
        Assert.False(File.Exists(Path.Combine(_destination, "B.dll")));
    }

    [Fact]
    public void Copy_KeepsNewerDestinationFiles_LeavesOutSkipFiles_AndNeedsItsSource()
    {
        WriteFile(_source, "Replaced.dll", "neu", New);
        WriteFile(_source, "Kept.dll", "neu", Old);
        // Thumbs.db is not in the skip list, yet it must still be missing afterwards, so the
        // service leaves it out on its own.
        WriteFile(_source, "Thumbs.db", "neu", New);
        WriteFile(_source, "GmSys.ini", "neu", New);
        WriteFile(_destination, "Replaced.dll", "installiert", Old);
        WriteFile(_destination, "Kept.dll", "installiert", New);

        // Replaced.dll is installed with an Old time and the source is New, so it is overwritten.
        // Kept.dll's installed copy is New and stays.
        _fileCopyService.Copy(_source, _destination, FileOverwrite.OnlyWhenExistingOlder, ["GmSys.ini"]);

        Assert.Equal("neu", File.ReadAllText(Path.Combine(_destination, "Replaced.dll")));
        Assert.Equal("installiert", File.ReadAllText(Path.Combine(_destination, "Kept.dll")));
        Assert.False(File.Exists(Path.Combine(_destination, "Thumbs.db")));
        Assert.False(File.Exists(Path.Combine(_destination, "GmSys.ini")));

        // The default Force mode replaces Kept.dll even though its destination copy is newer.
        _fileCopyService.Copy(_source, _destination);
        Assert.Equal("neu", File.ReadAllText(Path.Combine(_destination, "Kept.dll")));

        // A missing source folder throws instead of copying nothing.
        Assert.Throws<DirectoryNotFoundException>(() => _fileCopyService.Copy(Path.Combine(_source, "fehlt"), _destination));
    }
}
