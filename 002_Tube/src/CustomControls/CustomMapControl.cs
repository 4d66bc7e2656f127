/*
 * A stack layout that rebuilds its single child map whenever the pin, position or show flag
 * changes and all three are usable. Property setters write into bindable storage, and the
 * framework then reports each change by name to the OnPropertyChanged override. That override
 * checks the three inputs before creating a fresh Map. The new map takes the current map type and
 * user display, gets the pin and is centred on a 300 metre span.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Tube.CustomControls
{
    /// <summary>
    /// Stack layout that builds a map once a pin, a nonzero position and ShowMap are all
    /// set.
    /// </summary>
    public class CustomMapControl : StackLayout
    {
        #region Variables
        public static readonly BindableProperty ShowMapProperty = BindableProperty.Create("ShowMap", typeof(bool), typeof(CustomMapControl), false);

        /// <summary>
        /// The default is one Pin instance created with the property, so MapPin is non-null unless
        /// null is assigned.
        /// </summary>
        public static readonly BindableProperty MapPinProperty = BindableProperty.Create("MapPin", typeof(Pin), typeof(CustomMapControl), new Pin());

        /// <summary>
        /// The default (0, 0) fails the nonzero check, so no map appears until another position is
        /// set.
        /// </summary>
        public static readonly BindableProperty MapPositionProperty = BindableProperty.Create("MapPosition", typeof(Position), typeof(CustomMapControl), new Position(0, 0));

        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create("MapType", typeof(MapType), typeof(CustomMapControl), MapType.Street);

        /// <summary>
        /// The Street type and the true user display are only defaults; they are copied onto each
        /// map as it is built.
        /// </summary>
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create("IsShowingUser", typeof(bool), typeof(CustomMapControl), true);
        

        #endregion

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Only these three names start a rebuild. MapType and IsShowingUser changes are read
            // at the next rebuild but do not start one.
            if (propertyName == "MapPin" || propertyName == "ShowMap" || propertyName == "MapPosition")
            {
                // A latitude or longitude of exactly zero blocks the rebuild. For example, (51.5,
                // -0.12) passes, but (51.5, 0) does not.
                if (MapPin != null && MapPosition.Latitude != 0 && MapPosition.Longitude != 0 && ShowMap)
                {
                    if (ShowMap)
                    {
                        // Type and user display come from the bindable MapType and IsShowingUser.
                        Map map = new Map()
                        {
                            MapType = MapType,
                            IsShowingUser = IsShowingUser,
                        };

                        map.Pins.Add(MapPin);
                        map.MoveToRegion(MapSpan.FromCenterAndRadius(MapPosition, Distance.FromMeters(300)));

                        // Each qualifying change replaces the earlier map, so one map is shown.
                        Children.Clear();
                        Children.Add(map);
                    }
                }
            }
            // Forwarded in every case, so bindings and listeners still see each change whether or
            // not a map was rebuilt.
            base.OnPropertyChanged(propertyName);
        }

        public Pin MapPin
        {
            get => (Pin)GetValue(MapPinProperty);
            set
            {
                if (MapPin == value)
                {
                    return;
                }
              
                SetValue(MapPinProperty, value);
            }
        }

        public Position MapPosition
        {
            get => (Position)GetValue(MapPositionProperty);
            set
            {
                if (MapPosition == value)
                {
                    return;
                }

                SetValue(MapPositionProperty, value);
            }
        }

        public bool ShowMap
        {
            get => (bool)GetValue(ShowMapProperty);
            set
            {
                if (ShowMap == value)
                {
                    return;
                }
                SetValue(ShowMapProperty, value);
            }
        }

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set
            {
                if (IsShowingUser == value)
                {
                    return;
                }

                SetValue(IsShowingUserProperty, value);
                OnPropertyChanged();
            }
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set
            {
                if (MapType == value)
                {
                    return;
                }

                SetValue(MapTypeProperty, value);
                OnPropertyChanged();
            }
        }

        public CustomMapControl()
        {

        }
    }
}
