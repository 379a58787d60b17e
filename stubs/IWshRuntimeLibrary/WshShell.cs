// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which exists only on Windows:
// only the members the launcher calls. Save writes the shortcut as a small text file that holds its
// target, arguments and icon.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string pathLink;

        public WshShortcut(string pathLink)
        {
            this.pathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            var folder = Path.GetDirectoryName(pathLink);
            if (folder != "")
            {
                Directory.CreateDirectory(folder);
            }
            File.WriteAllLines(pathLink, new[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments, "IconLocation=" + IconLocation });
        }
    }
}
