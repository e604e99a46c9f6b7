namespace QuataTro.Licensing.Nls
{
  /// <summary>
  /// Delegate for busy state change events.
  /// </summary>
  /// <param name="sender">The busy state management class.</param>
  /// <param name="aIsBusy">Current busy state.</param>
  public delegate void BusyChangedDelegate(object sender, bool aIsBusy);
}
