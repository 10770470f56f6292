/*
 * Window width and height, read from JSON "width" and "height" keys.
 */
using Newtonsoft.Json;

namespace RenraRen
{
    public class WindowSize
    {
        [JsonProperty("width")]
        public int Width { get; set; }

        [JsonProperty("height")]
        public int Height { get; set; }
    }
}
