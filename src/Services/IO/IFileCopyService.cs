/*
 * Copies folder trees, limited either to the files a compare folder holds or by an overwrite rule
 * with skipped names, and clears read-only attributes.
 */
namespace ObtaTro.Services.IO
{
  public interface IFileCopyService
  {
    void Copy(string sourcePath, string destinationPath, string comparePath, string[]? filesToSkip = null);
    void Copy(string sourcePath, string destinationPath, FileOverwrite fileOverwrite = FileOverwrite.Force, string[]? filesToSkip = null);
    void RemoveReadOnlyAttribute(string folderPath);
  }
}
