/*
 * Update manifest as read by System.Text.Json: a version string plus file lists for regasm and
 * regsvr registration, mapped to camel-case JSON names.
 */
using System.Text.Json.Serialization;

namespace ObtaTro.Models
{
  public class UpdateManifest
  {
    [JsonPropertyName("version")]
    public string Version { get; set; }

    [JsonPropertyName("regasmFiles")]
    public List<string> RegasmFiles { get; set; }

    [JsonPropertyName("regsvrFiles")]
    public List<string> RegsvrFiles { get; set; }
  }
}
