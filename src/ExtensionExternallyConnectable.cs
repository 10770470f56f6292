/*
 * JSON shape for the externally_connectable setting, holding the list read from its "matches"
 * array.
 */
using IxneVia.BL.Interfaces.ODKv2;
using Newtonsoft.Json;

namespace RenraRen
{
    public class ExtensionExternallyConnectable : IExternallyConnectable
    {
        [JsonProperty("matches")]
        public string[] Matches { get; set; }
    }
}
