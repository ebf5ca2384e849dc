namespace pelnovel
{
    /// <summary>
    /// Holds the localisation of the open dialog.
    /// </summary>
    public static class Loc
    {
        public static CSLocalization Localization { get; set; }
    }
}
