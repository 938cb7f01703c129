namespace CALLAREL.PhotoTag.Data
{
    /// <summary>
    /// Used in unit of work to pass data enums and set the type of action we want performed in an implementation of IDataAction (DataAction);
    /// </summary>
    public enum DataActions
    {
        Add,
        Update,
        Delete
    }
    /// <summary>
    /// Useful in repositories so that we can control whether transactions share same locking scheme when finding records, or to override
    /// when needed.
    /// </summary>
    public enum DatabaseLockingScheme
    {
        DEFAULT,
        READ_COMMITTED,
        READ_UNCOMMITTED
    }

    public enum SystemVariableType
    {
        CurrentPartician
    }
}
