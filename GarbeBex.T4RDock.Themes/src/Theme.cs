using System;

namespace GarbeBex.T4RDock.Themes
{
    /// <summary>
    /// A vendor theme: its name and the resource dictionary that holds its values.
    /// </summary>
    public class Theme
    {
        public Theme(string name, Uri uri)
        {
            Name = name;
            Uri = uri;
        }

        public string Name { get; }

        public Uri Uri { get; }
    }
}
