/*
 * Holds one folder setting that is stored as user-scoped XML: a path plus switches for enabling it
 * and for moving files. A new folder can come from a folder browser dialog. When the folder is
 * disabled, it reports an empty directory string and no files. When it is enabled, it lists only
 * the top-level .txt files. Clone copies all three values into a new instance.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace PokerShowdown
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class WatchFolder : ICloneable
    {
        [UserScopedSetting()]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public bool Enable { get; set; }
        [UserScopedSetting()]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public bool MoveFiles { get; set; }
        [UserScopedSetting()]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public string Path { get; set; }

        /// <summary>
        /// Turns both switches on but leaves Path null, so a fresh instance is enabled yet has no
        /// folder.
        /// </summary>
        public WatchFolder()
        {
            Enable = true;
            MoveFiles = true;
        }
        public WatchFolder(string path, bool enable, bool moveFiles)
        {
            Enable = enable;
            Path = path;
            MoveFiles = moveFiles;
        }
        public static WatchFolder CreateWatchFolder()
        {
            WatchFolder wf = new WatchFolder();

            using FolderBrowserDialog fbd = new FolderBrowserDialog();
            var result = fbd.ShowDialog();

            // If the dialog is not confirmed with OK, the new folder is still returned, with its
            // Path left null.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                wf.Path = fbd.SelectedPath;
            }
            return wf;
        }
        public string GetDirectory()
        {
            string dir = string.Empty;

            if (Enable)
            {
                dir = Path;
            }
            return dir;
        }
        public List<string> GetFiles()
        {
            List<string> files;
            if (Enable)
            {
                // Lists only *.txt files directly inside Path, without searching subfolders, and
                // reads them into a list straight away.
                files = new List<string>(Directory.EnumerateFiles(Path, "*.txt", SearchOption.TopDirectoryOnly));
            }
            else
            {
                files = new List<string>();
            }
            return files;
        }

        public object Clone()
        {
            return new WatchFolder(Path,Enable, MoveFiles);
        }
    }
}
