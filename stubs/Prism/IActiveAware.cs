// Stand-in for Prism 7, which is not available here: IActiveAware.
using System;

namespace Prism
{
    /// <summary>
    /// A view or view model told by its region whether it is the active view.
    /// </summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }

        event EventHandler IsActiveChanged;
    }
}
