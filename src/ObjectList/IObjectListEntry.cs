namespace ObjectList
{
    /// <summary>
    /// A row of an ObjectListView: the object it shows.
    /// </summary>
    public interface IObjectListEntry<T>
    {
        T Object { get; }
    }
}
