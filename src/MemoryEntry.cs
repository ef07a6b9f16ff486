using System.Collections.Generic;

namespace WrongKey
{
    /// <summary>
    /// A figure the enemy remembers. Notes is a copy of the phrase's pitches, so clearing the
    /// phrase afterwards does not change it.
    /// </summary>
    public struct MemoryEntry
    {
        public string Id;
        public string Title;
        public int[] Notes;

        public MemoryEntry(string id, string title, IList<PlayedNote> phrase)
        {
            Id = id;
            Title = title;
            Notes = new int[phrase.Count];
            for (int i = 0; i < phrase.Count; i++) Notes[i] = phrase[i].Pitch;
        }
    }
}
