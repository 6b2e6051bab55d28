namespace SelectBoxControl
{
    /// <summary>
    /// An item a SelectBox lists and filters by its SelectName.
    /// </summary>
    public interface ISelectBox
    {
        string SelectName { get; }
    }
}
