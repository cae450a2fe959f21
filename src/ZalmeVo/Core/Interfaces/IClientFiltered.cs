namespace ZalmeVo.Core.Interfaces
{
    /// <summary>
    /// A data context whose data is filtered by the client chosen in its view.
    /// </summary>
    public interface IClientFiltered
    {
        ClientsFilterComboBoxItem SelectedClient { get; set; }
        void ClientSelectionChanged();
    }
}
