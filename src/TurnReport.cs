namespace WrongKey
{
    /// <summary>What one committed turn did, as Battle.Commit returns it.</summary>
    public sealed class TurnReport
    {
        public PhraseResult Phrase;
        public int EnemyDamage;
        public int PlayerDamage;
        public int Healed;
        public bool SpecialInterrupted;
        public string Summary = "";
    }
}
