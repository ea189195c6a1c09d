namespace Newtonsoft.Json.ObservableSupport
{
  /// <summary>
  /// Represents the method that handles the <see cref="E:Newtonsoft.Json.ObservableSupport.INotifyPropertyChanging.PropertyChanging"/> event.
  /// </summary>
  /// <param name="sender">The object that raised the event.</param>
  /// <param name="e">A <see cref="T:PropertyChangingEventArgs"/> that contains the event data.</param>
  public delegate void PropertyChangingEventHandler(object sender, PropertyChangingEventArgs e);
}
