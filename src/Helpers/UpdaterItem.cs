/*
 * JSON shapes for an update response: a list of items whose one-letter keys u, n, h and a map to
 * URL, file name, hash and action text.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Updater.Helpers
{
    public class UpdaterResponse
    {
        public List<UpdaterItem> Items { get; set; }
    }

    public class UpdaterItem
    {
        [JsonProperty("u")]
        public string Url { get; set; }
        [JsonProperty("n")]
        public string Filename { get; set; }
        [JsonProperty("h")]
        public string Hash { get; set; }
        [JsonProperty("a")]
        public string Action { get; set; }
    }
}
