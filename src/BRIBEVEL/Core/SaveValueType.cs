namespace BRIBEVEL.Core
{
    /// <summary>
    /// The kind of a save value; its number is the type byte of the binary form.
    /// </summary>
    public enum SaveValueType
    {
        Object,
        Array,
        String,
        Number,
        Bool
    }
}
