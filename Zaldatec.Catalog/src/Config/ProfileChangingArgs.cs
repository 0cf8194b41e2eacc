namespace Zaldatec.Catalog.Config
{
    /// <summary>
    /// Tells what is about to change in a profile; setting Cancel stops the change.
    /// </summary>
    public class ProfileChangingArgs : ProfileChangedArgs
    {
        public ProfileChangingArgs(ProfileChangeType changeType, string section, string entry, object value)
            : base(changeType, section, entry, value)
        {
        }

        /// <summary>
        /// Handlers share one instance, so a later handler can clear an earlier Cancel.
        /// </summary>
        public bool Cancel { get; set; }
    }
}
