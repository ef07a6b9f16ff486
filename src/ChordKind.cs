/*
 * Names chord kinds, with None as the value for no kind.
 */
namespace WrongKey
{
    public enum ChordKind
    {
        None,
        Major,
        Minor,
        Suspended,
        Diminished
    }
}
