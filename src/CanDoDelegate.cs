/// <summary>
/// Whether an action icon's action can be done now.
/// </summary>
public delegate bool CanDoDelegate();
