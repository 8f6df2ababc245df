/*
 * Holds the data for one menu entry: its name and text, the assembly path and class name, tooltip
 * content, images and an enabled flag. The constructors set only the name, text, path and class
 * name, plus the large image in the longer one; the other fields keep their defaults.
 */
using System;
using System.Drawing;

namespace GarbeBex.AppApi.Models.Menu
{
    [Serializable]
    public class DockableMenuItem
    {
        public string Name;
        public string Text;
        public string AssemblyPath;
        public string ClassName;
        public Bitmap SmallImage;
        public Bitmap LargeImage;
        public string ToolTip;
        public string LongDescription;
        public Bitmap ToolTipImage;
        /// <summary>
        /// Every constructor leaves this true, so an item starts enabled unless a caller clears it.
        /// </summary>
        public bool Enabled = true;

        public DockableMenuItem()
        {
        }

        public DockableMenuItem(string name, string text, string assemblyPath, string className)
        {
            Name = name;
            Text = text;
            AssemblyPath = assemblyPath;
            ClassName = className;
        }

        public DockableMenuItem(string name, string text, string assemblyPath, string className, Bitmap largeImage)
        {
            Name = name;
            Text = text;
            AssemblyPath = assemblyPath;
            ClassName = className;
            LargeImage = largeImage;
        }
    }
}
