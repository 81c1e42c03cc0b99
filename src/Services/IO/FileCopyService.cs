using Microsoft.Extensions.Logging;

namespace ObtaTro.Services.IO
{
  public class FileCopyService(ILogger<FileCopyService> logger) : IFileCopyService
  {
    private readonly ILogger<FileCopyService> _logger = logger;
    private readonly string[] DefaultFilesToSkip = ["vssver2.scc", "Thumbs.db"];

    /// <summary>
    /// Copies only files whose names also exist at the same relative place under comparePath. A
    /// destination folder is created only when a file is copied, but subdirectories are always
    /// walked.
    /// </summary>
    public void Copy(string sourcePath, string destinationPath, string comparePath, string[]? filesToSkip = null)
    {
      sourcePath = Utils.PathHelper.AddExtendedPathPrefix(sourcePath);
      destinationPath = Utils.PathHelper.AddExtendedPathPrefix(destinationPath);
      comparePath = Utils.PathHelper.AddExtendedPathPrefix(comparePath);

      DirectoryInfo sourceDirectory = new(sourcePath);
      DirectoryInfo compareDirectory = new(comparePath);

      FileInfo[] sourceFiles = sourceDirectory.GetFiles();
      // A missing compare folder means nothing is copied at that level. Subfolders are still
      // visited.
      FileInfo[] compareFiles = compareDirectory.Exists ? compareDirectory.GetFiles() : Array.Empty<FileInfo>();

      // Normalised here so the recursive calls always receive a non-null array.
      filesToSkip = filesToSkip ?? Array.Empty<string>();

      var filteredSourceFiles = FilterOutSkipFiles(sourceFiles, filesToSkip);
      foreach (var sourceFile in filteredSourceFiles)
      {
        if (compareFiles.Any(x => x.Name == sourceFile.Name))
        {
          Directory.CreateDirectory(destinationPath);
          string destFile = Path.Combine(destinationPath, sourceFile.Name);
          FileCopyTo(sourceFile, destFile);
        }
      }

      // Copy all Subdirectories into the new Directory
      var subDirectories = sourceDirectory.GetDirectories();
      foreach (DirectoryInfo subDirectory in subDirectories)
      {
        string destPathSubDir = Path.Combine(destinationPath, subDirectory.Name);
        string comparePathSubDir = Path.Combine(comparePath, subDirectory.Name);
        Copy(subDirectory.FullName, destPathSubDir, comparePathSubDir, filesToSkip);
      }
    }

    /// <summary>
    /// Copies the whole tree. The source must exist, and each destination folder is created even if
    /// it stays empty.
    /// </summary>
    public void Copy(string sourcePath, string destinationPath, FileOverwrite fileOverwrite = FileOverwrite.Force, string[]? filesToSkip = null)
    {
      sourcePath = Utils.PathHelper.AddExtendedPathPrefix(sourcePath);
      destinationPath = Utils.PathHelper.AddExtendedPathPrefix(destinationPath);

      filesToSkip = filesToSkip ?? Array.Empty<string>();

      DirectoryInfo sourceDirectory = new(sourcePath);
      if (!sourceDirectory.Exists)
      {
        throw new DirectoryNotFoundException("Source Ordner wurde nicht gefunden: " + sourcePath);
      }

      Directory.CreateDirectory(destinationPath);

      var sourceFiles = sourceDirectory.GetFiles();
      var filteredSourceFiles = FilterOutSkipFiles(sourceFiles, filesToSkip);

      // Copy Files into Directory
      foreach (var sourceFile in filteredSourceFiles)
      {
        var destFile = Path.Combine(destinationPath, sourceFile.Name);

        // A file is skipped only when the destination is strictly newer. Equal timestamps are
        // copied again.
        if (fileOverwrite == FileOverwrite.OnlyWhenExistingOlder)
        {
          if (File.Exists(destFile) && sourceFile.LastWriteTime < File.GetLastWriteTime(destFile))
          {
            continue;
          }
        }

        FileCopyTo(sourceFile, destFile);
      }

      // Copy all Subdirectories into the new Directory
      var subDirectories = sourceDirectory.GetDirectories();
      foreach (DirectoryInfo subDirectory in subDirectories)
      {
        string destPathSubDir = Path.Combine(destinationPath, subDirectory.Name);
        Copy(subDirectory.FullName, destPathSubDir, fileOverwrite, filesToSkip);
      }
    }

    /// <summary>
    /// Throws if the folder is missing. A file whose attribute change raises IOException is logged
    /// and skipped.
    /// </summary>
    public void RemoveReadOnlyAttribute(string folderPath)
    {
      folderPath = Utils.PathHelper.AddExtendedPathPrefix(folderPath);

      var folder = new DirectoryInfo(folderPath);
      if (!folder.Exists)
      {
        throw new DirectoryNotFoundException("Verzeichnis wurde nicht gefunden: " + folderPath);
      }

      var allFilesRecursively = folder.GetFiles("*.*", SearchOption.AllDirectories);

      foreach (var file in allFilesRecursively)
      {
        try
        {
          file.IsReadOnly = false;
        }
        catch (IOException ex)
        {
          _logger.LogWarning(ex, "Failed to remove ReadOnly-Attribute on file: {0}. Skipping ...", file.FullName);
        }
      }
    }

    /// <summary>
    /// System files and the default or given names are always excluded. Names compare
    /// case-insensitively.
    /// </summary>
    private FileInfo[] FilterOutSkipFiles(FileInfo[] files, string[] filesToSkip)
    {
      var filter = DefaultFilesToSkip.Concat(filesToSkip);

      return files
        .Where(x => !x.Attributes.HasFlag(FileAttributes.System))
        .Where(x => filter.Contains(x.Name, StringComparer.OrdinalIgnoreCase) is false)
        .ToArray();
    }

    private void FileCopyTo(FileInfo file, string destinationPath)
    {
      _logger.LogDebug("Copy {source} to {destination}", file.FullName, destinationPath);

      // Overwrite is always on here. FileOverwrite only decides whether a copy is attempted at
      // all.
      file.CopyTo(destinationPath, overwrite: true);
    }
  }
}
