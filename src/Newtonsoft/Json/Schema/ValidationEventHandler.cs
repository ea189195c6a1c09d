namespace Newtonsoft.Json.Schema
{
  /// <summary>
  /// Represents a method that is called when a validation event occurs.
  /// </summary>
  /// <param name="sender">The source of the event.</param>
  /// <param name="e">The <see cref="T:Newtonsoft.Json.Schema.ValidationEventArgs"/> instance containing the event data.</param>
  public delegate void ValidationEventHandler(object sender, ValidationEventArgs e);
}
