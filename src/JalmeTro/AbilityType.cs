namespace JalmeTro
{
    /// <summary>
    /// The key of a character's abilities: one kind each. The double-jump boots are boots.
    /// </summary>
    public enum AbilityType
    {
        Boots,
        Drill,
        Glide,
        Hover
    }
}
