/*
 * Location tab model contract: IModel plus property change notification, carrying a location id
 * and an exclusion flag.
 */
using System.ComponentModel;
using ZalmeVo.Core.Interfaces;

namespace ZalmeVo.Tabs.Location.Interfaces
{
    public interface ILocationTabModel : IModel, INotifyPropertyChanged
    {
        int LocationId { get; set; }
        bool ExcludeAutoDeploy { get; set; }
    }
}
