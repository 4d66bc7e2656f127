/*
 * A Map subclass that mirrors a bound observable pin collection into the map's own pins and
 * recentres on a bound position. It is marked obsolete with the error flag set, so any use fails
 * to compile. When the pins property is assigned, its change callback copies every pin across and
 * subscribes to that collection's change events. Later adds, removes, replaces and resets are
 * replayed on the main thread. A new position moves the map to a 300 metre radius around it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Tube.CustomControls
{
    [Obsolete("Deprecated, use CustomMapControl instead", true)]
    public class CustomMap : Map
    {
        IList<Pin> _mapPins;
        Position _mapPosition;

        /// <summary>
        /// On each assignment the callback clears the map's pins and copies every pin from the new
        /// collection, so both match at that moment.
        /// </summary>
        public static readonly BindableProperty MapPinsProperty = BindableProperty.Create("Pins", typeof(ObservableCollection<Pin>), typeof(CustomMap), new ObservableCollection<Pin>(), BindingMode.OneWay, null, (b, o, n) =>
        {
            CustomMap bindable = (CustomMap)b;
            bindable.Pins.Clear();
            ObservableCollection<Pin> Pins = (ObservableCollection<Pin>)n;
            foreach (Pin p in Pins)
            {
                bindable.Pins.Add(p);
            }

            // ensure changes in the collection will get applied to the Xamarin Map
            Pins.CollectionChanged += (sender, e) =>
            {
                // Collection events can be raised from any thread, so the pin edits are marshalled
                // to the main thread before the map is touched.
                Device.BeginInvokeOnMainThread(() =>
                {
                    switch (e.Action)
                    {
                        // Add, remove and replace share one path: old items are removed first,
                        // then new items added. Replacing pin A with pin B removes A, then adds B.
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                            if (e.OldItems != null)
                            {
                                foreach (object item in e.OldItems)
                                {
                                    bindable.Pins.Remove((Pin)item);
                                }
                            }
                            if (e.NewItems != null)
                            {
                                foreach (object item in e.NewItems)
                                {
                                    bindable.Pins.Add((Pin)item);
                                }
                            }
                            break;
                        // Reset carries no item lists, so the map's pins are cleared outright.
                        // Move and other actions fall through with no change.
                        case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                            bindable.Pins.Clear();
                            break;
                    }
                });
            };
        });

        /// <summary>
        /// Backed by a private field; PropertyChanged is raised only when Equals finds the new list
        /// different from the stored one.
        /// </summary>
        public IList<Pin> MapPins
        {
            get => _mapPins;
            set
            {
                if (Equals(_mapPins, value))
                {
                    return;
                }

                _mapPins = value;
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty MapPositionProperty = BindableProperty.Create("MapPosition", typeof(Position), typeof(CustomMap), new Position(0, 0), BindingMode.OneWay, null, (b, o, n) =>
        {
            CustomMap customMap = (CustomMap)b;
            // Each new position centres the map with a fixed 300 metre radius.
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius((Position)n, Distance.FromMeters(300)));
        });

        public Position MapPosition
        {
            get => _mapPosition;
            set
            {
                if (_mapPosition == value)
                {
                    return;
                }

                _mapPosition = value;
                OnPropertyChanged();
            }
        }

        public CustomMap()
        {

        }
    }
}
