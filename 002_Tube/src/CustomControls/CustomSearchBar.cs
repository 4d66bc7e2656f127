/*
 * A search bar exposing a Cancelled event, raised with empty event args only when a caller invokes
 * NotifyCancelled.
 */
using System;
using Xamarin.Forms;

namespace Tube.CustomControls
{
    public class CustomSearchBar : SearchBar
    {
        public event EventHandler Cancelled;

        public void NotifyCancelled()
        {
            // The null-conditional call makes this a no-op when nothing is subscribed.
            Cancelled?.Invoke(this, EventArgs.Empty);
        }

        public CustomSearchBar()
        {
        }
    }
}
