namespace FontAwesome
{
    /// <summary>
    /// Glyphs of the Font Awesome icon font (FA-S, FA-R) that the pages name.
    /// </summary>
    public static class FontAwesomeIcons
    {
        public const string Save = "\uf0c7";
        public const string Times = "\uf00d";
        public const string Camera = "\uf030";
        public const string File = "\uf15b";
    }
}
