namespace CaldaNor
{
    /// <summary>
    /// Enum of known folders.
    /// </summary>
    public enum KnownFolder
    {
        /// <summary>
        /// The Contacts.
        /// </summary>
        Contacts = 0,

        /// <summary>
        /// The Desktop folder.
        /// </summary>
        Desktop = 1,

        /// <summary>
        /// The Documents folder.
        /// </summary>
        Documents = 2,

        /// <summary>
        /// The Downloads folder.
        /// </summary>
        Downloads = 3,

        /// <summary>
        /// The Favorites folder.
        /// </summary>
        Favorites = 4,

        /// <summary>
        /// The Links folder.
        /// </summary>
        Links = 5,

        /// <summary>
        /// The Music folder.
        /// </summary>
        Music = 6,

        /// <summary>
        /// The Pictures folder.
        /// </summary>
        Pictures = 7,

        /// <summary>
        /// The Saved Games Folder.
        /// </summary>
        SavedGames = 8,

        /// <summary>
        /// The SavedSearches folder.
        /// </summary>
        SavedSearches = 9,

        /// <summary>
        /// The Videos folder.
        /// </summary>
        Videos = 10,
    }
}
