using System.ComponentModel;

namespace ZalmeVo.Core.Interfaces
{
    /// <summary>
    /// A view's data context: it loads its data and then updates what the view shows.
    /// </summary>
    public interface IDataContext : INotifyPropertyChanged
    {
        void RefreshData();
        void UpdateView();
    }
}
