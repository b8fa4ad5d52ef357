namespace BrivoRo.Animo.Data.Database.Tables
{
    /// <summary>
    /// Lets the database hand a flushed change back to the table it came from without knowing the
    /// table's item type.
    /// </summary>
    public interface ITable
    {
        void OnModification(object item, ModificationType modificationType);
    }
}
