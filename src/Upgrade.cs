namespace WrongKey
{
    /// <summary>
    /// Upgrade types; the slot view treats any value other than the first two like Variety.
    /// </summary>
    public enum Upgrade
    {
        Resonance,
        Resolution,
        Variety
    }
}
