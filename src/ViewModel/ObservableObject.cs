namespace EvmeFen.License.UI.ViewModel
{
    #region using directives

    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    #endregion // using directives

    /// <summary>
    /// A base class for objects of which the properties must be observable.
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        #region public members
        /// <summary>
        /// Warns the ViewModel/designer if the specified propertyName does not
        /// match any public property of this instance.
        /// </summary>
        /// <remarks>
        /// This method only exists in debug builds, and only serves to aid
        /// developers in ensuring properties are named correctly.
        /// </remarks>
        /// <param name="propertyName">The name of the property to check.</param>
        [Conditional("DEBUG"), DebuggerStepThrough]
        public virtual void VerifyPropertyName(string propertyName)
        {
            // Look for a public property with the specified name
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // ThrowOnInvalidPropertyName is never assigned in this class, so it stays false
                // unless a subclass overrides the getter.
                string message = "Invalid property name: " + propertyName;
                if (this.ThrowOnInvalidPropertyName)
                    throw new Exception(message);
                else
                    Debug.Fail(message);
            }
        }

        /// <summary>
        /// Requests immediate property change event, with the specified 
        /// property name being included.
        /// </summary>
        /// <param name="propertyName">
        /// The property name of the property that has changed.
        /// </param>
        public virtual void RaisePropertyChanged(string propertyName)
        {
            // The name is checked twice, here and inside OnPropertyChanged. Because of the
            // Conditional attribute, both calls disappear from non-DEBUG builds.
            this.VerifyPropertyName(propertyName);
            this.OnPropertyChanged(propertyName);

        }

        #endregion

        #region protected members
        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event if needed.
        /// </summary>
        /// <param name="propertyName">The name of the property that 
        /// changed.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Names are plain strings. A renamed property with a stale string is caught only in
            // DEBUG builds. In release builds the event still fires, but no binding listens for
            // that name.
            this.VerifyPropertyName(propertyName);

            // Copied to a local so that a handler removed between the null check and the call
            // cannot cause a NullReferenceException.
            PropertyChangedEventHandler theHandler = this.PropertyChanged;
            if (theHandler != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                theHandler(this, e);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown, or if a Debug.Fail() is used
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false, but subclasses used by unit tests might 
        /// override this property's getter to return true.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
        #endregion
    }
}
