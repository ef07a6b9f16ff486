namespace WrongKey
{
    /// <summary>
    /// What the enemy will do after the player's phrase. LockPitch and NextTonic stay -1 on turns
    /// that do not mute a key or change key.
    /// </summary>
    public sealed class EnemyIntent
    {
        public string Title = "";
        public int Attack;
        public int ShieldGain;
        public int LockPitch = -1;
        public int NextTonic = -1;

        /// <summary>The effects that a resolution cancels: shield gain, muting and modulation.</summary>
        public bool HasSpecial { get { return ShieldGain > 0 || LockPitch >= 0 || NextTonic >= 0; } }
    }
}
