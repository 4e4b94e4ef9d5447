/*
 * Keeps a two-way many-to-many registry of data controllers and the listeners that follow them,
 * and passes controller events on to those listeners. The first time a controller is registered,
 * its DataSourceChanged event is wired to a private handler, and so are its add, update and delete
 * events when it is a table controller. Each handler looks up the controller's current listeners
 * through GetListeners and calls the matching listener method. The two dictionaries mirror each
 * other, and each Add and Remove overload updates both sides. Removing a listener drops any
 * controller it leaves without listeners and raises DataControllerRemove with that controller's
 * ConfigID.
 */
using System;
using System.Collections.Generic;

namespace GingerCore
{
    public class DataListenManager
    {
        #region Private Methods

        /// <summary>
        /// Subscribes the manager's handlers once per controller. The controller's ListenMapped
        /// flag is the guard, so a controller that is already wired is skipped; attaching the
        /// handlers twice would deliver every notification twice.
        /// </summary>
        private void MapEventsToController(IDataController controller)
        {
            if(controller.ListenMapped)
            {
                return;
            }
            controller.DataSourceChanged += Controller_DataSourceChanged;
            // The add, update and delete events exist only on IDataTableController, so they are
            // hooked only when the runtime type implements that interface.
            if (ReflectionUtils.InterfaceImplemented(controller.GetType(), typeof(IDataTableController)))
            {
                IDataTableController tableController = (IDataTableController)controller;
                tableController.AddData += TableController_AddData;
                tableController.UpdateData += TableController_UpdateData;
                tableController.DeleteData += TableController_DeleteData;
            }
            controller.SetListenMapped(true);
        }

        /// <summary>
        /// Listeners are resolved from e.DataController, not from sender, and each one drops the
        /// entry with the event's key.
        /// </summary>
        private void TableController_DeleteData(object sender, DataControllerEventArgs e)
        {
            // GetListeners returns a copy, so a listener that registers or unregisters during the
            // notification does not disturb this loop.
            IDataControllerListener[] listeners = GetListeners(e.DataController);
            foreach (var lsnr in listeners)
            {
                lsnr.RemoveData(e.KeyValue, e.DataController);
            }
        }

        /// <summary>
        /// Each listener of the controller named in the event refreshes the single entry with the
        /// event's key.
        /// </summary>
        private void TableController_UpdateData(object sender, DataControllerEventArgs e)
        {
            IDataControllerListener[] listeners = GetListeners(e.DataController);
            foreach (var lsnr in listeners)
            {
                lsnr.RefreshData(e.KeyValue, e.DataController);
            }
        }

        /// <summary>
        /// On add, each listener first reloads all data and only then moves to the new key;
        /// swapping the two calls would search for the key in stale data.
        /// </summary>
        private void TableController_AddData(object sender, DataControllerEventArgs e)
        {
            IDataControllerListener[] listeners = GetListeners(e.DataController);
            for (int i = 0; i < listeners.Length; i++)
            {
                listeners[i].ResetData(e.DataController);
                listeners[i].LocateData(e.KeyValue, e.DataController);
            }
        }

        /// <summary>
        /// A changed data source makes every listener of that controller reload everything.
        /// </summary>
        private void Controller_DataSourceChanged(object sender, DataControllerEventArgs e)
        {
            IDataControllerListener[] listeners = GetListeners(e.DataController);
            foreach (var lsnr in listeners)
            {
                lsnr.ResetData(e.DataController);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Maps each controller to its listeners. A controller registered through Add(controller)
        /// can sit here with an empty list.
        /// </summary>
        private readonly Dictionary<IDataController, List<IDataControllerListener>> _controllers = new Dictionary<IDataController, List<IDataControllerListener>>();
        /// <summary>
        /// Maps each listener to the controllers it follows; this is the mirror of _controllers.
        /// </summary>
        private readonly Dictionary<IDataControllerListener, List<IDataController>> _listeners = new Dictionary<IDataControllerListener, List<IDataController>>();


        #endregion

        #region Events

        /// <summary>
        /// Raised with the controller's ConfigID when removing a listener leaves that controller
        /// with no listeners, so it is dropped from the registry.
        /// </summary>
        public event EventHandler<IntegerEventArgs> DataControllerRemove;

        #endregion

        #region Managing

        /// <summary>
        /// Links both sides and ignores duplicates: calling Add(L, C) twice leaves one entry in
        /// each list. Only a controller new to the registry is wired to events here, because one
        /// already present was wired when it was first added.
        /// </summary>
        public void Add(IDataControllerListener listener, IDataController controller)
        {
            if(_controllers.ContainsKey(controller))
            {
                List<IDataControllerListener> ls = _controllers[controller];
                if(!ls.Contains(listener))
                {
                    ls.Add(listener);
                }
            }
            else
            {
                _controllers.Add(controller, new List<IDataControllerListener>());
                _controllers[controller].Add(listener);
                MapEventsToController(controller);
            }
            if(_listeners.ContainsKey(listener))
            {
                List<IDataController> cs = _listeners[listener];
                if(!cs.Contains(controller))
                {
                    cs.Add(controller);
                }
            }
            else
            {
                _listeners.Add(listener, new List<IDataController>());
                _listeners[listener].Add(controller);
            }
        }

        /// <summary>
        /// Registers a controller with no listeners and wires its events; a controller already
        /// present is left as is.
        /// </summary>
        public void Add(IDataController controller)
        {
            if(_controllers.ContainsKey(controller))
            {
                return;
            }
            _controllers.Add(controller, new List<IDataControllerListener>());
            MapEventsToController(controller);
        }

        /// <summary>
        /// Registers a listener with no controllers. No events are involved on the listener side.
        /// </summary>
        public void Add(IDataControllerListener listener)
        {
            if (_listeners.ContainsKey(listener))
            {
                return;
            }
            _listeners.Add(listener, new List<IDataController>());
        }

        /// <summary>
        /// For each controller the listener followed, removes the listener from that controller's
        /// list, then deletes the listener's own entry. An unknown listener is ignored.
        /// </summary>
        public void Remove(IDataControllerListener listener)
        {
            if(!_listeners.ContainsKey(listener))
            {
                return;
            }
            // Works on a copy of the listener's controller list.
            IDataController[] cs = _listeners[listener].ToArray();
            for (int i = 0; i < cs.Length; i++)
            {
                if(_controllers.ContainsKey(cs[i]) && _controllers[cs[i]].Contains(listener))
                {
                    _controllers[cs[i]].Remove(listener);
                    // When the last listener leaves, the controller is dropped from the registry
                    // and subscribers learn its ConfigID.
                    if(_controllers[cs[i]].Count == 0)
                    {
                        _controllers.Remove(cs[i]);
                        if(DataControllerRemove != null)
                        {
                            DataControllerRemove(this, new IntegerEventArgs(cs[i].ConfigID));
                        }
                    }
                }
            }
            _listeners.Remove(listener);
        }

        /// <summary>
        /// Removes the controller from every listener's list and from the registry, then detaches
        /// its handlers. It resets ListenMapped so that a later Add wires the controller again.
        /// DataControllerRemove is not raised on this path.
        /// </summary>
        public void Remove(IDataController controller)
        {
            if(!_controllers.ContainsKey(controller))
            {
                return;
            }

            // Only the lists held as values change, never the dictionary's keys, so enumerating
            // Keys while removing from those lists is allowed.
            foreach (var lstnr in _listeners.Keys)
            {
                if (_listeners[lstnr].Contains(controller))
                {
                    _listeners[lstnr].Remove(controller);
                }
            }
            _controllers.Remove(controller);
            controller.DataSourceChanged -= Controller_DataSourceChanged;
            if (ReflectionUtils.InterfaceImplemented(controller.GetType(), typeof(IDataTableController)))
            {
                IDataTableController tableController = (IDataTableController)controller;
                tableController.AddData -= TableController_AddData;
                tableController.UpdateData -= TableController_UpdateData;
                tableController.DeleteData -= TableController_DeleteData;
            }
            controller.SetListenMapped(false);
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the registry through it. An unknown listener
        /// gets an empty array.
        /// </summary>
        public IDataController[] GetControllers(IDataControllerListener listener)
        {
            if(_listeners.ContainsKey(listener))
            {
                return _listeners[listener].ToArray();
            }
            else
            {
                return new IDataTableController[0];
            }
        }

        /// <summary>
        /// Returns a copy of the controller's listener list, or an empty array for an unknown
        /// controller; the event handlers rely on this copy.
        /// </summary>
        public IDataControllerListener[] GetListeners(IDataController controller)
        {
            if(_controllers.ContainsKey(controller))
            {
                return _controllers[controller].ToArray();
            }
            else
            {
                return new IDataControllerListener[0];
            }
        }

        #endregion
    }
}
