namespace WrongKey
{
    /// <summary>
    /// One note of the phrase, in the order it was added; Pitch is a pitch class from 0 to 11.
    /// </summary>
    public struct PlayedNote
    {
        public int Pitch;

        public PlayedNote(int pitch)
        {
            Pitch = pitch;
        }
    }
}
