using Xunit;

// Settings, logs and the download URL are process-wide: the tests run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObtaTro.Tests;

static class TestSetup
{
    /// <summary>Points ApplicationData (XDG_CONFIG_HOME) at a fresh folder, so settings.json and the logs start empty.</summary>
    public static string NewAppData()
    {
        var folder = NewFolder();
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        return folder;
    }

    public static string NewFolder()
    {
        var folder = Path.Combine(Path.GetTempPath(), "garsalix-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        return folder;
    }
}
