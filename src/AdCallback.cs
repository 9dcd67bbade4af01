/// <summary>
/// Callback signature that takes one boolean result and returns nothing.
/// </summary>
public delegate void AdCallback(bool result);
