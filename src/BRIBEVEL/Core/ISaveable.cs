namespace BRIBEVEL.Core
{
    /// <summary>
    /// Something that writes its state into a save value and reads it back.
    /// </summary>
    public interface ISaveable
    {
        SaveValue Save(SaveDocument document);
        void Load(SaveValue saveValue, SaveDocument document);
    }
}
