namespace BrivoRo.Animo.Data.Database
{
    /// <summary>
    /// How a table item changed: Insert for a new key, Update for the same instance changed in
    /// place, Replace for a different instance under an existing key, Delete for a removal.
    /// </summary>
    public enum ModificationType
    {
        Insert,
        Update,
        Replace,
        Delete
    }
}
