namespace Selbedex.AdvInstProjectEditor
{
    /// <summary>
    /// Told when the designer's data changes, so the open document shows as modified.
    /// </summary>
    public interface IContentModified
    {
        bool Modified { get; set; }
    }
}
