/*
 * Wraps an observable list of watch folders so the whole list can be saved as a single user-scoped
 * XML setting.
 */
using System.Collections.ObjectModel;
using System.Configuration;

namespace PokerShowdown
{
    [SettingsSerializeAs(SettingsSerializeAs.Xml)]
    public class WatchFolders : System.ICloneable
    {
        private ObservableCollection<WatchFolder> _folders;

        [UserScopedSetting()]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public ObservableCollection<WatchFolder> Folders
        {
            get { return _folders; }
            set { _folders = value; }
        }

        public WatchFolders()
        {
            Folders = new ObservableCollection<WatchFolder>();
        }
        /// <summary>
        /// Keeps the given collection itself rather than a copy, so later changes to it show
        /// through Folders.
        /// </summary>
        public WatchFolders(ObservableCollection<WatchFolder> watchFolders)
        {
            Folders = watchFolders;
        }
        /// <summary>
        /// Clones each folder so that edits to the copy leave the originals alone. The result is a
        /// bare ObservableCollection&lt;WatchFolder&gt;, not a WatchFolders, so callers cast to
        /// that type.
        /// </summary>
        public object Clone()
        {
            ObservableCollection<WatchFolder> folders = new ObservableCollection<WatchFolder>();

            foreach(WatchFolder wf in Folders)
            {
                folders.Add(wf.Clone() as WatchFolder);
            }
            return folders;
        }
    }
}
