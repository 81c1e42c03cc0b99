/*
 * The same four application kinds, used by GarsalixWinAppInfo.
 */
namespace ObtaTro.Models
{
  public enum GarsalixWinAppType 
  { 
    Client, 
    Server, 
    TerminalServer, 
    BoServer
  }
}
