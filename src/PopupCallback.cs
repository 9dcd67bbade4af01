/// <summary>
/// Popup callback signature receiving an integer id and a button name.
/// </summary>
public delegate void PopupCallback(int id, string buttonName);
