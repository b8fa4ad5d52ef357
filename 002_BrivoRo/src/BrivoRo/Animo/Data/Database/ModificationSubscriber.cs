namespace BrivoRo.Animo.Data.Database
{
    /// <summary>
    /// Listener for a table's TableModified event, called once per changed item after the change
    /// has been written to disk.
    /// </summary>
    public delegate void ModificationSubscriber<T>(T item, ModificationType modificationType);
}
