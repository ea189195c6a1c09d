namespace Newtonsoft.Json.ObservableSupport
{
  /// <summary>
  /// Represents the method that will handle the <see cref="E:Newtonsoft.Json.ObservableSupport.IRaiseItemChangedEvents.AddingNew"/> event raised when adding a value.
  /// </summary>
  /// <param name="sender">The source of the event.</param>
  /// <param name="e">An <see cref="T:Newtonsoft.Json.ObservableSupport.AddingNewEventArgs"/> that contains the event data.</param>
  public delegate void AddingNewEventHandler(object sender, AddingNewEventArgs e);
}
