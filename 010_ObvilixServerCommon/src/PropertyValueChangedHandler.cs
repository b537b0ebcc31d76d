using System;

namespace Obvilix.Server.Common
{
    /// <summary>
    /// Called when a reload of the server settings finds a subscribed setting changed.
    /// </summary>
    public delegate void PropertyValueChangedHandler(object sender, PropertyChangedEventArgs args);

    /// <summary>
    /// Which setting changed, with its value before and after.
    /// </summary>
    public class PropertyChangedEventArgs : EventArgs
    {
        public PropertyChangedEventArgs(string propertyName, object oldValue, object newValue)
        {
            PropertyName = propertyName;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string PropertyName { get; private set; }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }
}
