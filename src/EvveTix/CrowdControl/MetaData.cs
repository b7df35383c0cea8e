/*
 * Holds descriptive fields for a game pack, each mapped by JsonPropertyName to a lowercase JSON
 * key. Only Platform starts with a value, "PC". Connector is an array, so one pack can list
 * several.
 */
using System;
using System.Text.Json.Serialization;

namespace EvveTix.CrowdControl
{
    [System.Serializable]
    public class MetaData
    {
        [JsonPropertyName("name")]
        public string Name;
        [JsonPropertyName("safename")]
        public string SafeName;
        [JsonPropertyName("notes")]
        public string Notes;
        [JsonPropertyName("platform")]
        public string Platform = "PC";
        [JsonPropertyName("connector")]
        public string[] Connector;
        [JsonPropertyName("emulator")]
        public string Emulator;
        [JsonPropertyName("patch")]
        public bool Patch;
        [JsonPropertyName("guide")]
        public string Guide;
    }
}
