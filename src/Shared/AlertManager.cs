using System;
using Shared.Event;

namespace Shared
{
    /// <summary>
    /// Application-wide notices that any part can raise and any part can listen to.
    /// </summary>
    public static class AlertManager
    {
        /// <summary>
        /// A member of the organisation tree was checked; the value is its id.
        /// </summary>
        public static event EventHandler<TEventArgs<Guid>> TreeItemMemberSelected;

        /// <summary>
        /// A member of the organisation tree was unchecked; the value is its id.
        /// </summary>
        public static event EventHandler<TEventArgs<Guid>> TreeItemMemberUnSelected;

        public static void RaiseTreeItemMemberSelected(object sender, Guid id)
        {
            var handler = TreeItemMemberSelected;
            if (handler != null)
                handler(sender, new TEventArgs<Guid>(id));
        }

        public static void RaiseTreeItemMemberUnSelected(object sender, Guid id)
        {
            var handler = TreeItemMemberUnSelected;
            if (handler != null)
                handler(sender, new TEventArgs<Guid>(id));
        }
    }
}
