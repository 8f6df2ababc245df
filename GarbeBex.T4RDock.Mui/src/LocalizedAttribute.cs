using System;

namespace GarbeBex.T4RDock.Mui
{
    /// <summary>
    /// The caption of an enum member: its key in the string table and the text used without one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LocalizedAttribute : Attribute
    {
        public LocalizedAttribute(string key, string defaultValue)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public string Key { get; }

        public string DefaultValue { get; }
    }
}
