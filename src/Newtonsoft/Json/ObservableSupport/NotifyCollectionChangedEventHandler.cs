namespace Newtonsoft.Json.ObservableSupport
{
  /// <summary>
  /// Represents the method that handles the <see cref="E:Newtonsoft.Json.ObservableSupport.INotifyCollectionChanged.CollectionChanged"/> event.
  /// </summary>
  /// <param name="sender">The object that raised the event.</param>
  /// <param name="e">Information about the event.</param>
  public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
