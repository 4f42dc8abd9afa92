/*
 * Holds one output target's settings for serialization: its name, its name id, the chosen
 * renderer's id and that renderer's string key/value settings.
 */
using System;
using SPACommon;
using PluginManager;
using System.Xml.Serialization;

namespace SPAInternal.Objects
{
    [Serializable]
    public class TargetOutputItem
    {
        public string TargetName { get; set; }
        public string RendererId { get; set; }
        public string TargetNameId { get; set; }
        public SerializableDictionary<string, string> RendererSettings { get; set; }
    }
}
