/*
 * Holds the user-scoped settings the program restores each run and saves when they change: the
 * upload option, whether the upload notice was shown, the watch folders and a licence version
 * identifier.
 */
using System.Configuration;

namespace PokerShowdown
{
    /// <summary>
    /// The user's settings, kept between runs in the user's configuration file.
    /// </summary>
    public sealed class Settings1 : ApplicationSettingsBase
    {
        /// <summary>
        /// The single shared instance is wrapped by Synchronized for use from several threads.
        /// </summary>
        public static Settings1 Default { get; } = (Settings1)Synchronized(new Settings1());

        /// <summary>
        /// Uploading is off until the user turns it on.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UploadOption
        {
            get { return (bool)this[nameof(UploadOption)]; }
            set { this[nameof(UploadOption)] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool UploadNotificationGiven
        {
            get { return (bool)this[nameof(UploadNotificationGiven)]; }
            set { this[nameof(UploadNotificationGiven)] = value; }
        }

        /// <summary>
        /// The watch folders are stored as XML.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public WatchFolders WatchFolders
        {
            get { return (WatchFolders)this[nameof(WatchFolders)]; }
            set { this[nameof(WatchFolders)] = value; }
        }

        /// <summary>
        /// Empty by default; the LimeLM product version the licence is checked against.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string LimeLMVersionGuid
        {
            get { return (string)this[nameof(LimeLMVersionGuid)]; }
            set { this[nameof(LimeLMVersionGuid)] = value; }
        }
    }
}
