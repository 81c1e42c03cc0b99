/*
 * Kinds of installed application: client, server, terminal server and BO server.
 */
namespace ObtaTro.Models
{
  public enum AppType
  {
    Client,
    Server,
    TerminalServer,
    BoServer
  }
}
