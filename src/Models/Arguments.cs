/*
 * Command-line flags parsed from the argument array. Each flag is true when its short or long form
 * appears anywhere, as in "-s --force", and a null or empty array leaves all flags false. SetForce
 * can change Force after parsing.
 */
namespace ObtaTro.Models
{
  public sealed record Arguments
  {
    public bool IsConsoleMode { get; init; } = false;
    public bool IsSilent { get; init; } = false;

    public bool IsForce { get; private set; } = false;
    public void SetForce(bool value) => IsForce = value;

    public static Arguments Parse(string[] args)
    {
      if (args == null || args.Length == 0)
      {
        return new Arguments();
      }

      return new Arguments
      {
        IsConsoleMode = args.Any(x => new[] { "-c", "--console" }.Contains(x)),
        IsSilent = args.Any(x => new[] { "-s", "--silent" }.Contains(x)),
        IsForce = args.Any(x => new[] { "-f", "--force" }.Contains(x))
      };
    }
  }
}
